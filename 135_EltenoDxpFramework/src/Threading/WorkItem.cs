using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Provides the base for asynchronous operations.
	/// </summary>
	/// <remarks>Work items are returned to the calling thread when a result has been retrieved, or if the operation is cancelled.</remarks>
	/// <seealso cref="T:Elteno.Dxp.Framework.Threading.WorkManager" />
	[ApiVersion("2.2.0")]
	[ApiExtendable]
	public abstract class WorkItem : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(WorkItem));
		private static readonly Random Random = new Random();

		// These are shared by all work items, so they are static.
		private static readonly double LogLiveWorkItemsShare = Properties.Settings.Default.LogLiveWorkItemsPercentage / 100d;
		private static Dictionary<WorkItem, Tuple<string, string, string, string>> liveWorkItems = null;
		private static readonly object liveWorkItemsLock = new object();
		private static int latestItemId = 0;

		// These are for the individual work item instance.
		private readonly LinkedList<WorkItemHandler<WorkItem>> returnPath = new LinkedList<WorkItemHandler<WorkItem>>();
		private DateTime createdAt;
		private bool wasAdded;
		private int itemId = -1;
		private ApplicationThread applicationThread;
		private object tag;
		private WorkDispatcher workDispatcher;
		private bool dependentOnDocumentNode;
		private int modelGeneration;
		private Guid dispatcherGuid;
		private Snapshot<DocumentNode> snapshot;
		private LinkedListNode<WorkItem> queueNode;
		private readonly object isCanceledLock = new object();
		private bool isCanceled;
		private readonly CallbackRegistry cancelCallbacks = new CallbackRegistry();
		private CacheableObject cacheKey;
		private CacheableObject immutableResult;
		private bool serviceWasTemporarilyUnavailable = false;
		private TimeSpan delayTimeBeforeRetry;
		private object endWorkItemStatusHandlerCalledLock = new object();
		private bool endWorkItemStatusHandlerCalled = false;
		private readonly object markerDispatcherLock = new object();
		private WorkDispatcher markerDispatcher;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Elteno.Dxp.Framework.Threading.WorkItem" /> class.
		/// </summary>
		/// <remarks>Work items must not depend on <see cref="T:Elteno.Dxp.Framework.DocumentModel.DocumentNode" /> objects
		/// nor on <see cref="T:Elteno.Dxp.Framework.ApplicationModel.ApplicationThread"/>. The implementation may however wish to invoke methods on
		/// the work dispatcher, such as <see cref="M:Elteno.Dxp.Framework.Threading.WorkManager.InvokeOnApplicationThread(System.Action,System.Delegate)" />.</remarks>
		[ApiVersion("2.2.0")]
		protected WorkItem()
		{
		}

		internal TimeSpan DelayTimeBeforeRetry { get { return delayTimeBeforeRetry; } }

		internal bool ServiceWasTemporarilyUnavailable { get { return serviceWasTemporarilyUnavailable; } }

		[DoNotUseOutsideAssembly]
		internal bool NeededInitialization(WorkDispatcher workDispatcher, Executor initializationExecutor)
		{
			lock (markerDispatcherLock)
			{
				// A work item belongs to exactly one dispatcher. A repeat call with the same
				// dispatcher returns false without running the initializer again, and a different
				// dispatcher throws.
				if (markerDispatcher != null)
				{
					if (markerDispatcher != workDispatcher)
					{
						throw new ArgumentException("The item has already been marked with another dispatcher.".FormatInvariant());
					}
					return false;
				}
				else
				{
					markerDispatcher = workDispatcher;
					// This runs inside the lock, so concurrent callers block until initialization
					// completes and never see a half-initialized item.
					initializationExecutor();
					return true;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool TryInit(WorkDispatcher workDispatcher, DocumentNodeHandle workerModelHandle, WorkItemHandler<WorkItem> finalHandler)
		{
			TraceLogWithAnalysisInfo("Initializing work item", workDispatcher);
			this.workDispatcher = workDispatcher;
			// A null handle means the item reads no document. ReadModel then passes null, and
			// TryInit succeeds without a snapshot.
			dependentOnDocumentNode = (workerModelHandle != null);
			applicationThread = AnalysisServices.GetService<ApplicationThread>();

			if (applicationThread == null)
				log.Debug("Null application thread on work item.");

			if (workerModelHandle != null)
			{
				DocumentNode node = workerModelHandle.Node;
				// If the handle already points to a snapshot node, the new snapshot is derived
				// from it rather than from a live node.
				if (node != null && node.NodeInternals.NodeState.IsSnapshot)
				{
					log.Debug("Node was already a snapshot, creating new snapshot from snapshot.");
					snapshot = Snapshot<DocumentNode>.CreateFromSnapshotNode(node);
				}
				else
				{
					if (log.IsDebugEnabled)
					{
						if (applicationThread == null || !applicationThread.IsCurrentThreadApplicationThread)
						{
							log.Debug("Taking snapshot on non-application thread.");
						}
					}

					DocumentNode liveNode = workerModelHandle.LiveNode;
					// When the live node has been removed, snapshot stays null. TryInit then
					// returns false for a document-dependent item.
					if (liveNode != null)
					{
						TraceLogger.Trace(log, "Taking snapshot from live node.");
						snapshot = Snapshot<DocumentNode>.Create(liveNode);
					}
					else
					{
						log.Debug("Live node was removed.");
					}
				}
			}
			// The generation is captured here. IsResultValid compares against it later, so any
			// tick of the dispatcher generation after this point invalidates the result.
			modelGeneration = (int)workDispatcher.CurrentGeneration;
			if (TraceLogger.IsTraceEnabled(log))
			{
				TraceLogger.Trace(log, string.Format(CultureInfo.InvariantCulture, "Using model generation {0}.", modelGeneration));
			}
			dispatcherGuid = workDispatcher.ModelGuid;
			// The final handler goes at the front of the list. ReturnItem pops from the end, so
			// handlers pushed later run first and this one runs last.
			returnPath.AddFirst(finalHandler);

			if (Properties.Settings.Default.LogLiveWorkItems)
			{
				// Only a sampled share of items is tracked. For example, a setting of 25 gives a
				// share of 0.25, so about one item in four gets an id and a dictionary entry.
				if (Random.NextDouble() <= LogLiveWorkItemsShare)
				{
					lock (liveWorkItemsLock)
					{
						latestItemId++;
						itemId = latestItemId;
						if (liveWorkItems == null)
						{
							liveWorkItems = new Dictionary<WorkItem, Tuple<string, string, string, string>>();
						}
					}

					// createdAt is set only for sampled items. For all other items it stays at its
					// default value and ItemId stays -1.
					createdAt = DateTime.UtcNow;

					var stackTrace = Environment.StackTrace;
					// Items whose creating stack contains either of these names are not recorded.
					// wasAdded remains false for them, so Dispose skips them.
					if (!(stackTrace.ContainsOrdinal("MiniatureVisualizationWebView") || stackTrace.ContainsOrdinal("GraphicalTableWebView")))
					{
						wasAdded = true;

						string sessionId = string.Empty;
						string analysisInstanceId = string.Empty;
						string analysisPath = string.Empty;
						if (applicationThread != null)
						{
							sessionId = applicationThread.SessionId;
							analysisInstanceId = applicationThread.AnalysisInstanceId;
							analysisPath = applicationThread.AnalysisPath;
						}

						var workItemInfo = new Tuple<string, string, string, string>(sessionId, analysisInstanceId, analysisPath, stackTrace);
						lock (liveWorkItemsLock)
						{
							// The dictionary is created lazily under the lock in the block above,
							// so it is non-null here.
							if (!liveWorkItems.ContainsKey(this))
							{
								liveWorkItems.Add(this, workItemInfo);
							}
						}
					}
				}
			}


			// These increments are balanced in Dispose by DecrementLiveWorkItems and by
			// BackgroundTaskFinished through EndWorkItemStatusHandler.
			CorePerformanceCounters.ThreadingFramework.IncrementLiveWorkItems();

			if (applicationThread != null)
				applicationThread.BackgroundTaskStart();

			// Initialization OK if not dependent on document node and if the snapshot could be created.
			return !dependentOnDocumentNode || snapshot != null;
		}

		///<summary>Gets the <see cref="ApplicationThreadSettings"/> object, which describes the application thread settings
		///at the time the work item was retrieved.</summary>
		///<exception cref="T:System.InvalidOperationException">The work item has not yet been retrieved by <see cref="M:Elteno.Dxp.Framework.Threading.WorkDispatcher.TryRetrieveWorkItem``1(Elteno.Dxp.Framework.Threading.DepletionMode,Elteno.Dxp.Framework.Threading.WorkItemEquaityComparer,``0@)" />.</exception>
		[DoNotUseOutsideAssembly]
		internal ApplicationThreadSettings ApplicationThreadSettings
		{
			get
			{
				return applicationThread == null ? null : applicationThread.ApplicationThreadSettings;
			}
		}

		internal DateTime CreatedAt
		{
			get
			{
				return createdAt;
			}
		}

		internal int ItemId
		{
			get
			{
				return itemId;
			}
		}

		internal Snapshot<DocumentNode> SnapShot
		{
			get
			{
				return snapshot;
			}
		}

		/// <summary>
		/// Gets and sets a tag of choice to the work item.
		/// </summary>
		/// <exception cref="T:System.InvalidOperationException">The work item has already been added to a dispatcher.</exception>
		/// <remarks>The returning thread can use the tag to identify the work item.</remarks>
		[ApiVersion("2.2.0")]
		public object Tag
		{
			[ApiVersion("2.2.0")]
			get { return tag; }
			[ApiVersion("2.2.0")]
			set
			{
				// The tag is frozen once TryInit has assigned a dispatcher.
				if (workDispatcher != null)
				{
					throw new InvalidOperationException("Cannot be set after the work item has been added to the dispatcher.");
				}
				tag = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the result of the work item is valid.
		/// </summary>
		/// <remarks>The result is only valid if the data model has not changed since the work item was added to the dispatcher.</remarks>
		[ApiVersion("2.2.0")]
		public bool IsResultValid
		{
			[ApiVersion("2.2.0")]
			get { return (modelGeneration) == workDispatcher.CurrentGeneration; }
		}

		/// <summary>
		/// Gets a value indicating whether the work item has been cancelled.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool IsCanceled
		{
			[ApiVersion("2.2.0")]
			get
			{
				lock (isCanceledLock)
				{
					return isCanceled;
				}
			}
		}

		/// <summary>
		/// Gets the generation of the model that was used to create the work item.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int ModelGeneration
		{
			[ApiVersion("2.2.0")]
			get { return modelGeneration; }
		}

		/// <summary>
		/// Gets the immutable result of the work item.
		/// </summary>
		public object ImmutableResult
		{
			[ApiVersion("3.0.0")]
			get
			{
				Robustness.Validate(immutableResult != null, "The immutable result has not been set.".FormatInvariant());
				return immutableResult.WrappedObject;
			}
		}

		/// <summary>
		/// Gets a boolean indicating if any immutable result is available.
		/// </summary>
		public bool HasImmutableResult
		{
			[ApiVersion("3.0.0")]
			get { return immutableResult != null; }
		}

		/// <summary>
		/// Sets the immutable result value.
		/// </summary>
		/// <param name="result">The result of the work item.</param>
		/// <remarks>The given result must be immutable.</remarks>
		[ApiVersion("3.0.0")]
		public void SetImmutableResult(object result)
		{
			SetImmutableResultCore(result);
		}

		/// <summary>
		/// Sets the immutable result value to an object describing why the service was unavailable.
		/// </summary>
		/// <param name="description">A description of the event.</param>
		/// <param name="delayTimeBeforeRetry">A suggested delay before the item is retried.</param>
		/// <remarks>Use this method to set the result in an error situation, where a service needed by the work item was temporarily unavailable.</remarks>
		internal void SetServiceTemporarilyUnavailable(object description, TimeSpan delayTimeBeforeRetry)
		{
			this.serviceWasTemporarilyUnavailable = true;
			this.delayTimeBeforeRetry = delayTimeBeforeRetry;
			SetImmutableResult(description);
		}

		internal virtual void SetImmutableResultCore(object result)
		{
			// The result may be set only once. SetServiceTemporarilyUnavailable also counts as
			// setting it.
			Robustness.Validate(immutableResult == null, "The immutable result cannot be set twice.".FormatInvariant());
			this.immutableResult = CacheableObject.AsCachableObject(result);
		}

		internal CacheableObject CacheKey
		{
			get
			{
				return cacheKey;
			}
			[DoNotUseOutsideAssembly]
			set
			{
				Robustness.ValidateArgumentNotNull("CacheKey", value);
				cacheKey = value;
			}
		}

		internal Guid DispatcherGuid
		{
			get
			{
				return dispatcherGuid;
			}
		}

		[DoNotUseOutsideAssembly]
		internal int ImmutableResultByteSize
		{
			get
			{
				Robustness.Validate(HasImmutableResult, "The immutable result has not been set.".FormatInvariant());
				return immutableResult.SizeInBytes;
			}
		}

		internal WorkDispatcher WorkDispatcher
		{
			get { return workDispatcher; }
		}

		[DoNotUseOutsideAssembly]
		internal WorkerFactory WorkerFactory
		{
			get
			{
				return this.WorkDispatcher.GetWorkerFactory();
			}
		}

		[DoNotUseOutsideAssembly]
		internal LinkedListNode<WorkItem> QueueNode
		{
			[DoNotUseOutsideAssembly]
			get
			{
				return queueNode;
			}
			[DoNotUseOutsideAssembly]
			set
			{
				queueNode = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool IsBatchable(WorkItem baseItem)
		{
			// Items batch together only when they share the dispatcher and the model generation,
			// and either both lack a snapshot or both have snapshots of the same generation.
			return (this.WorkDispatcher == baseItem.WorkDispatcher
				&& ModelGeneration == baseItem.ModelGeneration
				&& (snapshot == null ? baseItem.snapshot == null :
					// if baseItem.snapshot is null, then the expression gives false, otherwise the generation number is compared
					baseItem.snapshot != null && snapshot.Generation == baseItem.snapshot.Generation));
		}

		/// <summary>
		/// Reads the model that was current at the time the work item was created.
		/// </summary>
		/// <returns>True if the result of the work item is valid, otherwise false.</returns>
		[ApiVersion("2.2.0")]
		public bool ReadModel<TModel>([InstantHandle] Action<TModel> readAction) where TModel : DocumentNode
		{
			Robustness.Validate(workDispatcher != null, "The work item has not been added to a dispatcher.");
			TraceLogger.Trace(log, "Reading model.");

			if (!dependentOnDocumentNode)
			{
				log.Debug("Reading null model.");
				readAction(null);
				return true;
			}

			// A dependent item whose snapshot is null has been disposed or never got a snapshot.
			if (snapshot == null)
				throw new ObjectDisposedException("WorkItem");

			bool result;
			// Reading happens on a clone, so the item's own snapshot stays usable for later reads
			// and is disposed only in Dispose.
			using (var readSnapshot = snapshot.Clone())
			{
				result = readSnapshot.Read((DocumentNode node) => readAction((TModel)node));
			}

			TraceLogger.Trace(log, "Finished reading model.");

			// A failed read means the snapshot no longer matches. Ticking the generation makes
			// IsResultValid false for this item and for any others at the same generation.
			if (!result)
			{
				TraceLogger.Trace(log, "Not valid, ticking generation.");

				// Tick model generation to indicate that results are going to be invalid
				// when returned later.
				workDispatcher.TickGeneration(ModelGeneration);
			}

			return IsResultValid;
		}

		/// <summary>
		/// Registers a result handler that will be invoked when the work item is returned later.
		/// </summary>
		/// <remarks>The handler is invoked on the calling thread. Expensive operations should not called from the handler, but rather just pass the return value in to a new work item. The handler may call <see cref="M:Elteno.Dxp.Framework.Threading.WorkItem.ReturnItem" /> to proceed with the next handler, which is useful for cascading work items.</remarks>
		[ApiVersion("2.2.0")]
		public void PushResultHandler<TItem>(WorkItemHandler<TItem> handler) where TItem : WorkItem
		{
			Robustness.ValidateArgumentNotNull("handler", handler);
			Robustness.Validate(this is TItem, "Incompatible work item type.");
			TraceLogger.Trace(log, "Pushing result handler.");

			lock (returnPath)
			{
				// The typed handler is wrapped so it fits in the untyped list. The cast is safe
				// because of the type check above.
				returnPath.AddLast((WorkItem workItem) => handler((TItem)workItem));
			}
		}

		/// <summary>
		/// Returns the item to the calling thread.
		/// </summary>
		/// <exception cref="T:System.InvalidOperationException">The work item has already been returned.</exception>
		[ApiVersion("2.2.0")]
		public void ReturnItem()
		{
			bool trace = TraceLogger.IsTraceEnabled(log);

			WorkItemHandler<WorkItem> handler;
			lock (returnPath)
			{
				if (trace)
				{
					TraceLogger.Trace(log, string.Format(CultureInfo.InvariantCulture, "Returning item, initial length {0}.", returnPath.Count));
				}

				Robustness.Validate(returnPath.Count > 0, "The work item has already been returned.");
				// The handler is taken out under the lock but invoked outside it, so a handler may
				// call ReturnItem again to reach the next one without deadlocking.
				handler = returnPath.Last.Value;
				returnPath.RemoveLast();
			}

			handler(this);
		}

		internal static Dictionary<WorkItem, Tuple<string, string, string, string>> GetLiveWorkItems(out object lockObject)
		{
			lockObject = liveWorkItemsLock;
			// The dictionary can be null until a sampled item is initialized. Callers must lock on
			// lockObject while using it.
			return liveWorkItems;
		}

		private static void TraceLogWithAnalysisInfo(string message, WorkDispatcher workDispatcher)
		{
			if (!TraceLogger.IsTraceEnabled(log))
				return;

			if (workDispatcher != null && workDispatcher.ApplicationThread != null)
			{
				// we dutifully log the analysis name, but we still output to the application thread's log,
				// where the work item is running.
				TraceLogger.TraceFormat(log, "{0} for {1}, WAID={2}.", message, workDispatcher.ApplicationThread.AnalysisPath, workDispatcher.ApplicationThread.AnalysisInstanceId);
			}
			else
			{
				TraceLogger.TraceFormat(log, "{0}.", message);
			}
		}

		[ApiVersion("2.2.0")]
		public void Dispose()
		{
			TraceLogWithAnalysisInfo("Disposing work item", this.WorkDispatcher);
			lock (returnPath)
			{
				// Every handler, including the final one, must have been popped before disposal.
				Robustness.Validate(returnPath.Count == 0, "Dispose called before result handler completed.");
			}

			if (snapshot != null)
			{
				TraceLogger.Trace(log, "Disposing snapshot.");
				snapshot.Dispose();
				snapshot = null;
			}

			cancelCallbacks.Clear();

			Dispose(true);

			if (Properties.Settings.Default.LogLiveWorkItems)
			{
				if (wasAdded)
				{
					lock (liveWorkItemsLock)
					{
						// ContainsKey guards against an entry missing from the dictionary.
						if (liveWorkItems.ContainsKey(this))
						{
							if (Properties.Settings.Default.LogLiveWorkItemsAlsoTerminated)
							{
								DateTime dateTimeNow = DateTime.UtcNow;
								double timeWorkItemWasAlive = dateTimeNow.Subtract(createdAt).TotalSeconds;
								var workItemInfo = liveWorkItems[this];
								var webLogData = new WebLogger.WebLiveJobsEventData(itemId, workItemInfo.Item1, workItemInfo.Item2, workItemInfo.Item3, workItemInfo.Item4, ToString(), timeWorkItemWasAlive, true, log4net.Core.Level.Info);
								WebLogger.WebLiveJobsLog.LogToWebLiveJobsLog(webLogData);
							}
							liveWorkItems.Remove(this);
						}
					}
				}
			}

			CorePerformanceCounters.ThreadingFramework.DecrementLiveWorkItems();

			// This guard makes sure BackgroundTaskFinished runs at most once per item, even if
			// EndWorkItemStatusHandler is also called elsewhere.
			EndWorkItemStatusHandler();

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Invoked when the work item is disposed.
		/// </summary>
		/// <param name="disposing">Indicates whether the method was invoked from <see cref="M:Elteno.Dxp.Framework.Threading.WorkItem.Dispose" />.
		/// If <see cref="M:Elteno.Dxp.Framework.Threading.WorkItem.Dispose(System.Boolean)" /> is invoked with the parameter value false, <see cref="M:Elteno.Dxp.Framework.Threading.WorkItem.Dispose(System.Boolean)" /> was invoked by the runtime from inside the finalizer and you should not reference other objects.</param>
		[ApiVersion("2.2.0")]
		protected virtual void Dispose(bool disposing)
		{
		}

		internal void Cancel()
		{
			TraceLogger.Trace(log, "Cancelling work item.");

			Action invoker;
			lock (isCanceledLock)
			{
				isCanceled = true;
				// The flag is set and the invoker taken under the same lock as registration. A
				// callback therefore either gets captured here or sees isCanceled in
				// RegisterCancelCallback and runs immediately. Callbacks run outside the lock.
				invoker = cancelCallbacks.GetCallbackInvoker();
			}
			invoker();
		}

		[DoNotUseOutsideAssembly]
		internal IDisposable RegisterCancelCallback(Action action)
		{
			lock (isCanceledLock)
			{
				if (!isCanceled)
					return cancelCallbacks.Register(action);
			}
			// When the item is already cancelled, the action runs synchronously and there is no
			// registration to dispose, so null is returned.
			action();
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal void EndWorkItemStatusHandler()
		{
			lock (endWorkItemStatusHandlerCalledLock)
			{
				if (endWorkItemStatusHandlerCalled)
					return;

				endWorkItemStatusHandlerCalled = true;
			}

			ApplicationThread appThread = applicationThread;
			if (appThread != null)
				appThread.BackgroundTaskFinished();
		}

		[ApiVersion("2.2.0")]
		public sealed override bool Equals(object obj)
		{
			return base.Equals(obj);

		}
		[ApiVersion("2.2.0")]
		public sealed override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
