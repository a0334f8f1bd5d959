namespace Elteno.Dxp.Framework.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using log4net;
	using log4net.Util.TypeConverters;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.DocumentModel.Snapshots;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Diagnostics;
	using RuntimeProperties = Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;

	/// <summary>
	/// Keeps track of commands and document history. This is the class that controls
	/// the document's undo and redo stack.
	/// </summary>
	internal sealed class CommandHistory : IDisposable
	{
		[DoNotUseOutsideAssemblyAttribute]
		internal static ILog log = LogManager.GetLogger(typeof(CommandHistory));

		[DoNotUseOutsideAssemblyAttribute]
		internal static ILog log_State = LogManager.GetLogger(typeof(CommandHistoryState));

		private readonly DocumentViewManager documentViewManager;
		private readonly List<Action> notUpToDateCallbacks;
		private readonly ApplicationThread applicationThread;
		private readonly IServiceProvider serviceProvider;
		private readonly SnapshotLock snapshotLock;

		// ------------------------------------
		//   Variables per document instance.
		// ------------------------------------
		CommandHistoryState state;
		bool isStreamingTransaction;
		private readonly ActiveTransactionAccumulator activeTransactionAccumulator;
		private readonly List<Action> exchangeSnapshotCallbacks;
		private bool aggregatedTransaction;
		private readonly Stack<AggregatedTransactionHandleImpl> aggregatedTransactionHandleStack;
		private readonly AggregatedTransactionAccumulator aggregatedTransactionAccumulator;
		private readonly PropertyChangedAccumulator externalEventAccumulator;
		private readonly PropertyChangedAccumulator highlightPropertyChangedAccumulator;
		private readonly UndoRedoManager undoRedoManager;
		private readonly List<ITransactionCompletingCallback> transactionCompletingCallbacks;
		private readonly List<WorkerThreadExecutor> afterTransactionCompletedCallbacks;
		private readonly Stack<List<Action>> onInternalTransactionRollbackCallbacks;
		private bool disposed;
		private readonly PropertyChangedAccumulator undoRedoEventAccumulator;
		private readonly InternalEventsPropertyChangedAccumulator internalEventAccumulator;
		private readonly Dictionary<Guid, DocumentNode> documentNodeIds;
		/// <summary>
		/// Important: 
		/// #Generations must never be decremented or incremented exept by SnapshotDocumentManager.StepGeneration()
		/// The commandhistory should perhaps no even know about the snapshotdocumentmanager.
		/// </summary>
		private SnapshotDocumentManager snapshotDocumentManager;
		private readonly Stack<TransactionHandle> openTransactionHandleStack;
		private TransientTransactionContext transientTransactionContext;
		private readonly TransientTransactionContextManager transientTransactionContextManager;
		private readonly object transientTransactionContextLock = new object();
		private bool isOnDemandLoadingAllowed = true;
		private readonly LazyUndoableEvaluator lazyUndoableEvaluator;
		private MasterLiveDocument masterLiveDocument;
		private bool documentIsDisposing;

		/// <summary>
		/// Gets or sets the current processing state of the command history.
		/// </summary>
		CommandHistoryState State
		{
			get { return state; }
			set { state = value; }
		}

		/// <summary>
		/// Event that is raised when a transaction completes.
		/// </summary>
		internal event EventHandler<TransactionCompletedEventArgs> TransactionCompleted;

		/// <summary>
		/// Initializes a new instance of the CommandHistory class.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal CommandHistory(ApplicationThread applicationThread, IServiceProvider serviceProvider, int currentGeneration, UndoRedoManager undoRedoManager, MasterLiveDocument masterLiveDocument, MasterSnapshotDocument masterSnapshotDocument, SnapshotDocument currentSnapshotDocument, DocumentViewManager documentViewManager)
		{
			Robustness.ValidateArgumentNotNull("applicationThread", applicationThread);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			this.documentViewManager = documentViewManager;
			this.applicationThread = applicationThread;
			this.serviceProvider = serviceProvider;
			this.activeTransactionAccumulator = new ActiveTransactionAccumulator();
			this.aggregatedTransactionAccumulator = new AggregatedTransactionAccumulator();
			this.externalEventAccumulator = new PropertyChangedAccumulator();
			this.highlightPropertyChangedAccumulator = new PropertyChangedAccumulator();
			this.undoRedoEventAccumulator = new PropertyChangedAccumulator();
			this.internalEventAccumulator = new InternalEventsPropertyChangedAccumulator();
			this.State = CommandHistoryState.Idle;
			isStreamingTransaction = false;
			this.undoRedoManager = undoRedoManager;
			aggregatedTransactionHandleStack = new Stack<AggregatedTransactionHandleImpl>();
			documentNodeIds = new Dictionary<Guid, DocumentNode>();
			this.masterLiveDocument = masterLiveDocument;
			this.snapshotDocumentManager = new SnapshotDocumentManager(currentGeneration, masterSnapshotDocument, currentSnapshotDocument, serviceProvider);
			this.notUpToDateCallbacks = new List<Action>();
			this.snapshotLock = new SnapshotLock();
			this.lazyUndoableEvaluator = new LazyUndoableEvaluator(this.undoRedoManager);
			transactionCompletingCallbacks = new List<ITransactionCompletingCallback>();
			this.afterTransactionCompletedCallbacks = new List<WorkerThreadExecutor>();
			this.onInternalTransactionRollbackCallbacks = new Stack<List<Action>>();
			this.exchangeSnapshotCallbacks = new List<Action>();
			this.openTransactionHandleStack = new Stack<TransactionHandle>();
			this.transientTransactionContextManager = new TransientTransactionContextManager();
			
			undoRedoManager.CommandHistory = this;
		}

		/// <summary>
		/// Starts the undo manager.
		/// </summary>
		internal void StartUndoRedoManager()
		{
			undoRedoManager.Start();
		}

		/// <summary>
		/// Gets or sets if to use file for undo redo stack.
		/// </summary>
		public static bool UseFileForUndoRedoStack
		{
			get
			{
				return PagedCommandStack.UseFileForStack;
			}
			set
			{
				PagedCommandStack.UseFileForStack = value;
			}
		}

		/// <summary>
		/// Returns true if the undo redo manager has been started 
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal bool IsUndoRedoManagerStarted
		{
			get
			{
				return this.undoRedoManager.IsStarted;
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal TransientTransactionContext TransientTransactionContext
		{
			get
			{
				return transientTransactionContext;
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal SnapshotLock SnapshotLock
		{
			get
			{
				return snapshotLock;
			}
		}

		/// <summary>
		/// Gets the parent service provider. This object service provider is also returned when resolving
		/// services on the command, but will normally not contain this command history.
		/// </summary>
		internal IServiceProvider ServiceProvider
		{
			get { return serviceProvider; }
		}

		internal int CurrentGenerationNumber
		{
			get { return SnapshotDocumentManager.CurrentGenerationNumber; }
		}

		/// <summary>
		/// Gets whether the command history is currently executing a streaming transaction
		/// </summary>
		internal bool IsStreamingTransaction
		{
			get
			{
				return isStreamingTransaction;
			}
		}

		/// <summary>
		/// Get the application thread.
		/// </summary>
		internal ApplicationThread ApplicationThread
		{
			get
			{
				return this.applicationThread;
			}
		}

		/// <summary>
		/// Gets the undo stack. Transactions pushed to this stack can be undone.
		/// </summary>
		internal HistoryStack UndoStack
		{
			get { return undoRedoManager.UndoStack; }
		}

		/// <summary>
		/// The redo stack. Transactions on this stack can be redone.
		/// </summary>
		internal HistoryStack RedoStack
		{
			get { return undoRedoManager.RedoStack; }
		}

		/// <summary>
		/// Gets whether the command history is idle and not currently executing a transaction
		/// </summary>
		internal bool IsIdle
		{
			get
			{
				return this.State == CommandHistoryState.Idle;
			}
		}

		/// <summary>
		/// Creates a command history in invalid state exception.
		/// </summary>
		/// <param name="operation"></param>
		/// <returns></returns>
		private InvalidOperationException InvalidState(string operation)
		{
			return ExceptionHelper.InvalidOperation("Invalid operation '{0}' to the command history when in state '{1}'.", operation, this.State);
		}

		/// <summary>
		/// Throws an invalid handle exception.
		/// </summary>
		private static void InvalidHandle()
		{
			throw ExceptionHelper.InvalidOperation("The provided handle is not currently open.");
		}

		/// <summary>
		/// OpenTransaction is called by <see cref="TransactionHandle.TransactionHandle"/>.
		/// </summary>
		/// <param name="transactionHandle"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void OpenTransaction(TransactionHandle transactionHandle)
		{
			this.openTransactionHandleStack.Push(transactionHandle);
		}

		/// <summary>
		/// CloseTransaction is called by <see cref="TransactionHandle.Dispose"/>.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal void CloseTransaction(TransactionHandle transactionHandle)
		{
			if (this.openTransactionHandleStack.Count == 0)
				throw ExceptionHelper.InvalidOperation("Attempt to close a transaction but no transactions are currently open.");
			if (this.openTransactionHandleStack.Peek() != transactionHandle)
				throw ExceptionHelper.InvalidOperation("Attempt to close a transaction that is not the innermost open transaction.");
			this.openTransactionHandleStack.Pop();
		}

		/// <summary>
		/// IncludeTransactionInAggregatedTransaction is called by
		/// <see cref="AggregatedTransactionHandle.IncludeTransaction"/>.
		/// </summary>
		/// <param name="handle"></param>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void IncludeTransactionInAggregatedTransaction(AggregatedTransactionHandleImpl handle, Executor executor)
		{
			// Validate that the handle is actually open.
			if (this.aggregatedTransactionHandleStack.Peek() == handle)
				this.Transaction(executor, true, false, Guid.Empty, false);
			else
				throw ExceptionHelper.InvalidOperation("Attempt to include a transaction throgh an aggregated " +
					"transaction handle which is not on top of the transaction handle stack.");
		}

		/// <summary>
		/// Validates whether the current thread may start a transaction
		/// and throws an exception if it may not.
		/// </summary>
		/// <remarks>
		/// Only the main application thread may write to the document.
		/// Additionally, no writes to the main document are permitted
		/// while reading a snapshot document.
		/// </remarks>
		[DoNotUseOutsideAssemblyAttribute]
		internal void ValidateCurrentThreadMayStartTransaction()
		{
			this.applicationThread.ValidateOnApplicationThread();

			ThreadTransactionInfo threadTransactionInfo = ThreadTransactionInfo.GetCurrentInfoIfTransactionIsOpen();
			if (threadTransactionInfo != null && !threadTransactionInfo.OperatesOnLive)
				throw ExceptionHelper.InvalidOperation("Attempt to perform an operation on the live document while reading from a snapshot.");
		}

		private void Transaction(Executor executor, bool visible, bool sticky, Guid stickyGuid, bool isHighlight)
		{
			using (TransactionHandle handle = BeginTransaction(visible, sticky, stickyGuid, false, true, false, isHighlight))
			{
				executor.Invoke();
				handle.FlagForCommit();
			}
		}

		private TransactionHandle BeginTransaction(bool visible, bool sticky, Guid stickyGuid, bool isInternal, bool rollbackNestedInternalTransactionAtException, bool isStreamingProperty, bool isHighlight)
		{
			ValidateCurrentThreadMayStartTransaction();

			// Idle means we're starting an outermost transaction
			if (this.State == CommandHistoryState.Idle) 
			{
				if(this.transientTransactionContext != null)
				{
					TraceLogger.Trace(log, "Beginning an outermost transaction inside a transient transaction.");
				}

				// The snapshot lock is held from here until EndTransactionAndRaiseEventsOnUiThread
				// or the rollback path releases it, so background snapshots cannot be taken while
				// the live document is being changed.
				object busyProof = snapshotLock.Acquire();
				
				//Important to create the generation.
				this.SnapshotDocumentManager.StepGeneration();

				// A transaction that is not visible opens the accumulator in hiding mode, so its
				// commands are recorded but the resulting transaction is treated as invisible when
				// it is pushed.
				this.activeTransactionAccumulator.Open(!visible);
				this.externalEventAccumulator.Open();
				highlightPropertyChangedAccumulator.Open();
				this.State = CommandHistoryState.Executing;
				isStreamingTransaction = isStreamingProperty;

				ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);

				var transactionHandle = new OutermostTransactionHandle(this, busyProof, false, sticky, stickyGuid, isHighlight);
				// A plain outermost transaction is returned directly; an internal one is wrapped
				// so that committing or rolling back the internal handle also disposes this
				// outermost handle.
				if (!isInternal)
					return transactionHandle;
				// Internal transactions must be visible; the check runs after the lock and
				// generation step, so throwing here leaves the state already set to Executing.
				if (!visible)
					throw new InvalidOperationException("Invisible internal transaction");
				activeTransactionAccumulator.BeginInternalTransaction();
				internalEventAccumulator.Open();
				return new InternalTransactionHandle(this, transactionHandle, true, true);
			}

			// MSOut32908, command executed when this instance is in reading state will throw InvalidOperationException
			if (this.State == CommandHistoryState.Executing)
			{
				if (isInternal)
				{
					if (!visible)
						throw new InvalidOperationException("Invisible internal transaction");
					this.activeTransactionAccumulator.BeginInternalTransaction();
					// Only the first internal transaction opens the internal event accumulator;
					// nested ones get a handle that is not marked outermost, so only that first
					// one closes and raises the queue.
					if (internalEventAccumulator.IsOpen)
						return new InternalTransactionHandle(this, null, false, rollbackNestedInternalTransactionAtException);
					internalEventAccumulator.Open();
					return new InternalTransactionHandle(this, null, true, rollbackNestedInternalTransactionAtException);
				}
				else
				{	
					// The previous hiding flag is kept on the handle and restored on commit, so an
					// invisible nested transaction does not hide commands that follow it in a
					// visible parent.
					bool oldHiding = activeTransactionAccumulator.BeginTransaction(visible);
					return new NestedTransactionHandle(this, oldHiding);
				}
			}

			// ok with invisible internal transactions in setting up event handlers mode
			if (isStreamingProperty)
			{
				if (this.State == CommandHistoryState.Unexecuting
					|| this.State == CommandHistoryState.Reexecuting
						|| this.State == CommandHistoryState.RollbackingAggregated)
				{
					if (isInternal)
					{
						if (!visible)
							throw new InvalidOperationException("Invisible internal transaction");

						if (internalEventAccumulator.IsOpen)
							return new InternalTransactionHandle(this, null, false, rollbackNestedInternalTransactionAtException);

						internalEventAccumulator.Open();
						return new InternalTransactionHandle(this, null, true, rollbackNestedInternalTransactionAtException);
					}
					else
					{
						throw new InvalidOperationException("Invisible internal transaction");
					}
				}
			}
			// Any other combination, such as Reading, RaisingEvents or a non-streaming request
			// during undo, is rejected.
			throw this.InvalidState("Transaction");
		}

		/// <summary>
		/// Called by <see cref="TransactionHandle.Dispose"/>, which made the by-transaction created
		/// snapshot of the document aspiring to become the new master snapshot.
		/// </summary>
		private void CommitOutermostTransaction(object busyProof, bool oldHiding, bool sticky, Guid stickyGuid, bool isHighlight)
		{
			// This method will run on the worker thread while the main thread may already
			// have been assigned work in Idle state.
			Transaction transaction;
			bool wasStreaming;
			try
			{
				using (Timing.BeginBlock("Calling transaction completing callbacks"))
				{
					// Callbacks may register further completing callbacks while running, so the
					// list is drained in rounds until no new ones appear.
					while (transactionCompletingCallbacks.Count > 0)
					{
						ITransactionCompletingCallback[] callbacks = transactionCompletingCallbacks.ToArray();
						transactionCompletingCallbacks.Clear();

						for (int i = 0; i < callbacks.Length; ++i)
						{
							ITransactionCompletingCallback callback = callbacks[i];
							try
							{
								callback.OnTransactionCompleting();
							}
							catch
							{
								callback.OnTransactionRollbacking();
								transactionCompletingCallbacks.InsertRange(0, callbacks.Skip(i + 1));
								throw;
							}
						}
					}
				}
				activeTransactionAccumulator.EndTransaction(oldHiding);
			}
			catch(Exception exception)
			{
				// A failure in a completing callback or in closing the nested hiding level turns
				// the whole outermost transaction into a rollback before the exception propagates.
				this.RollbackOutermostTransaction(exception, busyProof);
				throw;
			}

			// Extract the closed transaction containing all commands done since beginning the transaction.
			// This call also marks the accumulator to collect a new nested transaction.
			transaction = activeTransactionAccumulator.Close();

			// The streaming flag is captured before the event raising resets it through
			// SetIdleState, so TransactionCompleted still reports it.
			wasStreaming = isStreamingTransaction;

			// Events are raised and the lock is released before the transaction is pushed, so the
			// state is Idle again when OnTransactionCompleted checks it.
			EndTransactionAndRaiseEventsOnUiThread(busyProof);

			// While an aggregated transaction is open, completed transactions are collected there
			// instead of going straight onto the undo stack.
			if (aggregatedTransaction)
			{
				aggregatedTransactionAccumulator.AddTransaction(transaction);
			}
			else
			{
				undoRedoManager.PushTransaction("Anonymous transaction", transaction, sticky, stickyGuid);
			}
			InvokeAndClearAfterTransactionCompletedCallbacks();

			OnTransactionCompleted(isHighlight, wasStreaming);
		}

		/// <summary>
		/// Called by <see cref="TransactionHandle.PerformRollback"/>.
		/// </summary>
		private void RollbackOutermostTransaction(Exception exception, object busyProof)
		{
			Progress currentProgress = ProgressService.CurrentProgress;
			try
			{
				ProgressService.CurrentProgress = new IgnoringReportsProgress();

				// Set rollbacking state to allow unexecuting, but not release snapshot lock.
				if (exception != null)
				{
					if (ExceptionHelper.IsOfType(typeof(CanceledException), exception, true))
					{
						if (log.IsDebugEnabled)
							log.Debug("Rolling back transaction due to beeing canceled", exception);
						else
							log.Info("Rolling back transaction due to beeing canceled");
					}
					else
					{
						log.Error("Rolling back transaction due to exception", exception);
					}
				}
				else if (log.IsDebugEnabled)
				{
					log.DebugFormat("Rolling back outermost transaction containing {0} commands.", activeTransactionAccumulator.CommandCount);
				}
				// The Rollbacking state is what allows Unexecute and EnqueuePropertyChanged to run
				// while the recorded commands are undone.
				this.State = CommandHistoryState.Rollbacking;

				// Extract the closed transaction containing all commands done since beginning the transaction,
				// and complete closing of the active transaction accumulator.
				Transaction transaction = activeTransactionAccumulator.Close();

				undoRedoEventAccumulator.Open();
				transaction.UnexecuteCommands(undoRedoEventAccumulator);
				// Events caused by undoing the commands are moved into the external queue so
				// listeners see the live document return to its earlier values.
				undoRedoEventAccumulator.Close().ProcessEventsEnqueuedByUndoRedoOrRollback(externalEventAccumulator, this.transientTransactionContext);

				foreach (ITransactionCompletingCallback callback in transactionCompletingCallbacks)
				{
					callback.OnTransactionRollbacking();
				}
				transactionCompletingCallbacks.Clear();
				
				// Always raise stored events to get the active snapshot in sync with the live document.
				// Nothing has actually changed though.
				ExecuteWithOnDemandDisabled(() => EndTransactionAndRaiseEventsOnUiThread(busyProof));
				// Pending after-completion callbacks are discarded because the transaction they
				// waited for did not complete.
				afterTransactionCompletedCallbacks.Clear();
				return;
			}
			// Ensure that state is returned to idle response to exception, and that the
			// snapshot lock is released.
			catch(Exception exception2)
			{
				// If the rollback itself fails, the history is forced back to Idle and the lock is
				// released here, because the normal path through
				// EndTransactionAndRaiseEventsOnUiThread was not reached.
				SetIdleState();

				// Release lock taken by transaction.
				this.snapshotLock.Release(busyProof);

				// The original failure, if there was one, is kept as well as the rollback failure.
				if (exception != null)
					throw new RollbackException(exception, exception2);
				throw new RollbackException(exception2);
			}
			finally
			{
				ProgressService.CurrentProgress = currentProgress;
			}
		}

		private void CallExchangeSnapshotCallbacks()
		{
			Action[] callbacks;
			// The list is copied under its lock so callbacks can add or remove handlers while they
			// run without changing the collection being enumerated.
			lock (exchangeSnapshotCallbacks)
			{
				callbacks = exchangeSnapshotCallbacks.ToArray();
			}
			foreach (Action c in callbacks)
				c.Invoke();
		}

		/// <summary>
		/// Returns the command history to idle state.
		/// </summary>
		private void SetIdleState()
		{
			// Closing the thread transaction info, resetting the streaming flag and clearing the
			// transaction context together make up the return to Idle; every path that leaves a
			// transaction, undo, redo or read calls this.
			ThreadTransactionInfo.Close();
			this.State = CommandHistoryState.Idle;
			isStreamingTransaction = false;
			Elteno.Dxp.Framework.DocumentModel.TransactionContext.Clear();
		}

		/// <summary>
		/// Called by <see cref="TransactionHandle.Dispose"/>.
		/// </summary>
		private void CommitNestedTransaction(bool oldHiding)
		{
			activeTransactionAccumulator.EndTransaction(oldHiding);
		}

		/// <summary>
		/// Called by <see cref="TransactionHandle.PerformRollback"/>.
		/// </summary>
		private void RollbackNestedTransaction()
		{
		}

		/// <summary>
		/// Locks calling thread until property modification has been evaluated on the application thread.
		/// Called by <see cref="CommitOutermostTransaction"/> and <see cref="RollbackOutermostTransaction"/>.
		/// </summary>
		private void EndTransactionAndRaiseEventsOnUiThread(object busyProof)
		{
			PropertyChangedQueue changedProperties;
			using (PerformanceLogger.Begin("CommandHistory.RaiseEvents"))
			{
				// The external queue is closed while the lock is still held, so no further events
				// can be added to it after the live document is unlocked.
				changedProperties = externalEventAccumulator.Close();
				// We don't need the thread to be working in transaction mode anymore
				ThreadTransactionInfo.Close();
				//release the snapshot lock
				snapshotLock.Release(busyProof);

				//after the release of the Snapshot lock to make sure we dont get a dead lock with invokeontherightthread via commandhistory.executorequest.
				applicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission(() =>
						{
							try
							{
								// The UI thread opens its own live transaction info so that event
								// handlers can read the live document while the state is
								// RaisingEvents.
								ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
								this.State = CommandHistoryState.RaisingEvents;
								// Not-up-to-date callbacks run before the snapshot exchange
								// callbacks and before any property events, so listeners learn
								// that the active snapshot is stale before they are told what
								// changed.
								RaiseNotUptoDateWorkPackages();

								CallExchangeSnapshotCallbacks();

								changedProperties.RaiseExternal();

								//After the softwareupdate changes has been made the ValueChanged events shall be issued.  
								PropertyChangedQueue highlightPropertyChangedQueue = highlightPropertyChangedAccumulator.Close();
								this.State = CommandHistoryState.RaisingHighlightEvents;
								highlightPropertyChangedQueue.RaiseExternal();
							}
							finally
							{
								// The history always returns to Idle, even if an event handler
								// throws.
								SetIdleState();
							}
						});
			}
		}

		/// <summary>
		/// Invokes and clears the callbacks registered for when the active snapshot becomes not up to date.
		/// </summary>
		private void RaiseNotUptoDateWorkPackages()
		{
			foreach (Action callback in notUpToDateCallbacks)
				callback();
			notUpToDateCallbacks.Clear();
		}

		void InvokeAndClearAfterTransactionCompletedCallbacks()
		{
			if (afterTransactionCompletedCallbacks.Count > 0)
			{
				// We will make a copy of current callbacks to be able to clear them
				// and still not lose track of recently added callbacks.
				var copy = new List<WorkerThreadExecutor>(afterTransactionCompletedCallbacks);
				afterTransactionCompletedCallbacks.Clear();
				foreach (WorkerThreadExecutor callback in copy)
				{
					callback.Invoke();
				}
			}
		}

		private void OnTransactionCompleted(bool completedTransactionWasHighlight, bool completedTransactionWasStreaming)
		{
			// TransactionCompleted handlers may start new transactions, which is only valid once
			// the history is Idle again.
			if (State != CommandHistoryState.Idle)
				throw ExceptionHelper.InvalidOperation("Attempt to raise TransactionCompleted event in state: {0}", State);

			if (this.TransactionCompleted != null)
				this.TransactionCompleted(this, new TransactionCompletedEventArgs(completedTransactionWasHighlight, completedTransactionWasStreaming));
		}

		/// <summary>
		/// Executes the work queued to callback when document is in Idle or not running.
		/// This method is called from the worker thread that runs the document.
		/// </summary>
		/// <param name="executor"></param>
		internal void ExecuteWhenIdle(WorkerThreadExecutor executor)
		{
			// Outside Idle the executor is deferred until the current commit, undo or redo
			// finishes; a rollback clears it without running it.
			if (this.State == CommandHistoryState.Idle)
				executor();
			else
				afterTransactionCompletedCallbacks.Add(executor);
		}

		internal bool IsOnDemandLoadingAllowed
		{
			get { return isOnDemandLoadingAllowed; }
		}

		/// <summary>
		/// Adds a callback that will be invoked when the active snapshot becomes not uptodate.
		/// This is done when a new transaction completes, and when the UI thread is processing
		/// events after an undo or redo.
		/// </summary>
		/// <param name="notUpToDateCallbackReceiver"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void AddNotUptoDateCallback(Action notUpToDateCallbackReceiver)
		{
			// Registrations are accepted only while a change is being applied or its events
			// raised, because RaiseNotUptoDateWorkPackages runs and clears the list only on those
			// paths.
			switch (this.State)
			{
				case CommandHistoryState.Executing:
				case CommandHistoryState.RaisingEvents:
				case CommandHistoryState.Unexecuting:
				case CommandHistoryState.Reexecuting:
				case CommandHistoryState.Rollbacking:
					this.notUpToDateCallbacks.Add(notUpToDateCallbackReceiver);
					break;

				default:
					throw ExceptionHelper.InvalidOperation("Attempt to AddNotUptoDateWorkPackage in state '{0}'.", this.State);
			}
		}

		/// <summary>
		/// Undoes a previously executed transaction in the provided executor.
		/// </summary>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void UndoTransaction(Executor executor)
		{
			this.applicationThread.ValidateOnApplicationThread();
			if (State == CommandHistoryState.Idle)
			{
				// Undo follows the same lock and generation order as an outermost transaction; the
				// lock is released once the executor has finished changing the live document,
				// before any events are raised.
				object busyProof = snapshotLock.Acquire();
            
				//Important to create the generation.
				this.SnapshotDocumentManager.StepGeneration();

				this.State = CommandHistoryState.Unexecuting;

				DocumentModel.TransactionContext.Create();

				try
				{
					ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
					undoRedoEventAccumulator.Open();
					externalEventAccumulator.Open();
					highlightPropertyChangedAccumulator.Open();
					try
					{
						// The executor is expected to call Unexecute for each transaction it
						// undoes; Unexecute throws unless the state is Unexecuting or another
						// rollback state.
						executor();
						undoRedoEventAccumulator.Close().ProcessEventsEnqueuedByUndoRedoOrRollback(externalEventAccumulator, this.transientTransactionContext);
					}
					finally
					{
						snapshotLock.Release(busyProof);
					}

					PropertyChangedQueue changedProperties = externalEventAccumulator.Close();
			
					this.State = CommandHistoryState.RaisingEvents;
					RaiseNotUptoDateWorkPackages();

					CallExchangeSnapshotCallbacks();

					changedProperties.RaiseExternal();
					PropertyChangedQueue highlightPropertyChangedQueue = highlightPropertyChangedAccumulator.Close();
					this.State = CommandHistoryState.RaisingHighlightEvents;
					highlightPropertyChangedQueue.RaiseExternal();
					InvokeAndClearAfterTransactionCompletedCallbacks();

				}
				finally
				{
					SetIdleState();
					// TransactionCompleted is raised even when the undo failed, after the state
					// has been reset to Idle.
					OnTransactionCompleted(false,false);
				}
			}
			else
			{
				throw InvalidState("UndoTransaction");
			}
		}

		/// <summary>
		/// Unexecutes a transaction.
		/// </summary>
		/// <param name="transaction"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void Unexecute(Transaction transaction)
		{
			// Reexecuting is also accepted, so a redo executor can undo commands while recovering
			// from a failed re-execution.
			if (this.State == CommandHistoryState.Unexecuting
				|| this.State == CommandHistoryState.RollbackingAggregated
				|| this.State == CommandHistoryState.Rollbacking
				|| this.State == CommandHistoryState.Reexecuting)
			{
				transaction.UnexecuteCommands(this.undoRedoEventAccumulator);
			}
			else
			{
				throw InvalidState("Unexecute"); // Internal error
			}
		}

		/// <summary>
		/// Redoes the latest undone transaction.
		/// </summary>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void RedoTransaction(Executor executor)
		{
			this.applicationThread.ValidateOnApplicationThread();

			if (State == CommandHistoryState.Idle)
			{
				object busyProof = snapshotLock.Acquire();

				//Important to create the generation.
				this.SnapshotDocumentManager.StepGeneration();

				this.State = CommandHistoryState.Reexecuting;

				// The transaction context is created for its side effect on the current thread and
				// is cleared again by SetIdleState.
				DocumentModel.TransactionContext.Create();

				try
				{
					ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
					undoRedoEventAccumulator.Open();
					externalEventAccumulator.Open();
					highlightPropertyChangedAccumulator.Open();
					try
					{
						// The executor is expected to call Reexecute for each transaction it
						// redoes; Reexecute accepts only the Reexecuting state.
						executor();
						undoRedoEventAccumulator.Close().ProcessEventsEnqueuedByUndoRedoOrRollback(externalEventAccumulator, this.transientTransactionContext);

					}
					finally
					{
						snapshotLock.Release(busyProof);
					}

					PropertyChangedQueue changedProperties = externalEventAccumulator.Close();

					this.State = CommandHistoryState.RaisingEvents;
					RaiseNotUptoDateWorkPackages();

					CallExchangeSnapshotCallbacks();

					changedProperties.RaiseExternal();
					//After the softwareupdate changes has been made the ValueChanged events shall be issued.  
					PropertyChangedQueue highlightPropertyChangedQueue = highlightPropertyChangedAccumulator.Close();
					this.State = CommandHistoryState.RaisingHighlightEvents;
					highlightPropertyChangedQueue.RaiseExternal();
					InvokeAndClearAfterTransactionCompletedCallbacks();
				}
				finally
				{
					SetIdleState();
					OnTransactionCompleted(false, false);
				}
			}
			else
			{
				throw InvalidState("RedoTransaction");
			}
		}

		/// <summary>
		/// Reexecutes a transaction, used when performing a redo operation.
		/// </summary>
		/// <param name="transaction"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void Reexecute(Transaction transaction)
		{
			if (this.State == CommandHistoryState.Reexecuting)
			{
				transaction.ReexecuteCommands(this.undoRedoEventAccumulator);
			}
			else
			{
				throw InvalidState("Reexecute"); // Internal error
			}
		}

		/// <summary>
		/// Performs a custom internal transaction.
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void InternalTransaction(string displayName, Executor executor)
		{
			using (TransactionHandle handle = this.BeginInternalTransaction(false, false))
			{
				executor();
				handle.FlagForCommit();
			}
		}

		/// <summary>
		/// Opens an internal transaction. Used for example when changing something in the getHashCode function
		/// of a formula property
		/// </summary>
		/// <param name="rollbackNestedInternalTransactionAtException">
		/// If rollbackNestedInternalTransactionAtException is set to true, all internal events posted in the transaction will
		/// be rolled back in case an exception is thrown in the transaction. If false, internal events posted in the transaction
		/// will be committed despite an exception being thrown in the transaction.
		/// </param>
		/// <param name="isStreamingProperty">True if a streaming or HeavyProcess property is currently evaluated</param>
		[DoNotUseOutsideAssemblyAttribute]
		internal TransactionHandle BeginInternalTransaction(bool rollbackNestedInternalTransactionAtException, bool isStreamingProperty)
		{
			applicationThread.ValidateOnApplicationThread();
			return BeginTransaction(true, false, Guid.Empty, true, rollbackNestedInternalTransactionAtException, isStreamingProperty, false);
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal TransactionHandle BeginStickyTransaction(Guid guid)
		{
			applicationThread.ValidateOnApplicationThread();
			return BeginTransaction(true, true, guid, false, true, false, false);
		}

		void CommitInternalTransaction(bool isOuterMostTransaction)
		{
			// The active accumulator may already be closed when an internal transaction commits
			// during undo, redo or rollback, because those paths never call
			// BeginInternalTransaction on it.
			if (activeTransactionAccumulator.IsOpen)
				activeTransactionAccumulator.CommitInternalTransaction();
			if (isOuterMostTransaction)
			{
				var internalEventsQueue = internalEventAccumulator.Close();
				// Inside a transient transaction, internal events are raised to internal listeners
				// but are not queued for external listeners.
				if (transientTransactionContext == null)
				{
					externalEventAccumulator.Add(internalEventsQueue);
				}
				internalEventsQueue.RaiseInternal();
			}
		}

		/// <summary>
		/// Used when an internal transaction fails but was opened with
		/// rollbackNestedInternalTransactionAtException set to false: its commands and events are
		/// kept, and internal handlers are not run.
		/// </summary>
		void CommitInternalTransactionWithoutRaisingInternalEvents(bool isOuterMostTransaction)
		{
			activeTransactionAccumulator.CommitInternalTransaction();
			if (isOuterMostTransaction)
			{
				var internalEventsQueue = internalEventAccumulator.Close();
				externalEventAccumulator.Add(internalEventsQueue);
				// do not raise internal events

			}

		}

		void RollbackInternalTransaction(bool isOuterMostTransaction)
		{
			// Only the commands of this internal transaction are popped and undone; commands from
			// the enclosing transaction stay recorded.
			Transaction transaction = activeTransactionAccumulator.PopInternalTransaction();
			Progress currentProgress = ProgressService.CurrentProgress;
			try
			{
				ProgressService.CurrentProgress = new IgnoringReportsProgress();
				// The state is switched to Rollbacking only for the undo and always goes back to
				// Executing, including on failure, so the outer transaction can carry on.
				this.State = CommandHistoryState.Rollbacking;
				undoRedoEventAccumulator.Open();
				transaction.UnexecuteCommands(this.undoRedoEventAccumulator);
				undoRedoEventAccumulator.Close().ProcessEventsEnqueuedByUndoRedoOrRollback(externalEventAccumulator, this.transientTransactionContext);
				this.State = CommandHistoryState.Executing;
			}
			catch (Exception exception)
			{
				this.State = CommandHistoryState.Executing;
				throw new RollbackException(exception);
			}
			finally
			{
				ProgressService.CurrentProgress = currentProgress;
			}

			// The internal event queue of a rolled-back outermost internal transaction is closed
			// and discarded without being raised.
			if (isOuterMostTransaction)
				internalEventAccumulator.Close();
		}

		/// <summary>
		/// Performs an automatic setter invalidation transaction if not inside an
		/// aggregated transaction, in that case the executor is included in the aggregated transaction.
		/// </summary>
		/// <param name="executor"></param>
		/// <param name="isHighlight"></param>
		/// <remarks>
		/// A transaction is typically automatically started when a documentnode property is modified
		/// This transaction is "invisible", meaning it will not be pushed to the undo stack. Also,
		/// the property change will be recorded by the current snapshot. A command may decide to
		/// open an invisible transaction to change a property on something other than itself.
		/// In that case the undo of that operator may be a different projection.
		/// </remarks>
		[DoNotUseOutsideAssemblyAttribute]
		internal void InvisibleTransaction(Executor executor, bool isHighlight)
		{
			// Inside an aggregated transaction, the setter change runs through the top aggregated
			// handle so its commands belong to the aggregate and are not pushed on their own.
			if (aggregatedTransaction)
			{
				//The aggregated transaction is tied to the command history and we cannot build execution info yet.
				this.aggregatedTransactionHandleStack.Peek().IncludeTransaction(executor);
			}
			else
			{
				this.Transaction(executor, false, false, Guid.Empty, isHighlight);
			}
		}

		internal void ExecuteWithOnDemandDisabled(Executor executor)
		{
			applicationThread.ValidateOnApplicationThread();
			bool wasAllowed = isOnDemandLoadingAllowed;
			// The previous value is restored rather than set to true, so nested calls leave
			// loading disabled until the outermost call ends.
			isOnDemandLoadingAllowed = false;

			try
			{
				executor();
			}
			finally
			{
				isOnDemandLoadingAllowed = wasAllowed;
			}
		}

		/// <summary>
		/// Performs a highlight change, directly when raising events and otherwise
		/// in an invisible transaction.
		/// </summary>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void HighlightTransaction(Executor executor)
		{
			// While events are being raised, a highlight change runs directly, because a new
			// transaction cannot be started in that state.
			if(state == CommandHistoryState.RaisingEvents)
			{
				executor();
			}
			else
			{
				this.InvisibleTransaction(executor, true);
			}
		}

		/// <summary>
		/// Performs a visible sticky transaction identified by the provided guid.
		/// </summary>
		/// <param name="executor"></param>
		/// <param name="guid"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void StickyTransaction(Guid guid, Executor executor)
		{
			this.Transaction(executor, true, true, guid, false);
		}

		/// <summary>
		/// Fires runtime property value invalidation triggers for properties assigned to special properties
		/// (such as RefreshableDataConfiguration in DataTables).
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal void FireInvalidationTriggersForAssignableRuntimeProperty(DocumentNode ownerNode, PropertyName propertyName, StreamingTriggerTrace streamingTriggerTrace)
		{
			RuntimeProperties.InvalidationReason invalidationReason;
			switch (State)
			{
				case CommandHistoryState.Executing:
					invalidationReason = RuntimeProperties.InvalidationReason.ModificationOfLive;
					break;
				case CommandHistoryState.Unexecuting:
				case CommandHistoryState.Reexecuting:
				case CommandHistoryState.Rollbacking:
					invalidationReason = RuntimeProperties.InvalidationReason.ModificationOfLiveDueToUndoRedoOrRollback;
					break;
				default:
					throw InvalidState("FireInvalidationTriggersForAssignableRuntimeProperty");
			}

			ownerNode.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(
				propertyName,
				null,
				RuntimeProperties.InvalidationLevel.NotValidInLive,
				invalidationReason, false, streamingTriggerTrace);
		}

		/// <summary>
		/// Executes a command.
		/// </summary>
		/// <param name="command"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void Execute(UndoableCommandBase command)
		{
			if (State == CommandHistoryState.Executing)
			{
				//Updates the accumulator and calls the Execute method in the command.
				activeTransactionAccumulator.Execute(command);

				//Updates the execution info for the modification.
				var changedProperty = command.GetChangedProperty();
				if (changedProperty != null)
				{
					switch (changedProperty.Node.InternalNodeState)
					{
						// Changes to attached or shared nodes invalidate runtime values and queue
						// an internal event; reconfiguring nodes are invalidated without an event;
						// frozen nodes are neither.
						case InternalNodeState.Attached:
						case InternalNodeState.Shared:
							{
								changedProperty.Node.DocumentNodeInternals.InvalidateRuntimeNodes(
									changedProperty.PropertyName,
									changedProperty.DocumentViewKey,
									RuntimeProperties.InvalidationLevel.NotValidInLive,
									RuntimeProperties.InvalidationReason.ModificationOfLive);
								internalEventAccumulator.Add(changedProperty);
								break;
							}
						case InternalNodeState.Reconfiguring:
							{
								changedProperty.Node.DocumentNodeInternals.InvalidateRuntimeNodes(
											changedProperty.PropertyName,
											changedProperty.DocumentViewKey,
											RuntimeProperties.InvalidationLevel.NotValidInLive,
											RuntimeProperties.InvalidationReason.ModificationOfLive);
								break;
							}
						case InternalNodeState.Frozen:
						case InternalNodeState.SharedFrozen:
							break;
						default:
							{
								//notice: Not hitting this throw yields in a bunch of nunit tests failing.
								throw new InvalidOperationException(Localization.Format("Unexpected state '{0}' when command history executes a command.", changedProperty.Node.InternalNodeState));
							}
					}
				}
			}
			else
			{
				throw InvalidState("Execute");
			}
		}

		/// <summary>
		/// Starts an aggregated transaction.
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="transient"></param>
		internal AggregatedTransactionHandle BeginAggregatedTransaction(string displayName, bool transient, DocumentNode node)
		{
			applicationThread.ValidateOnApplicationThread();
			// An aggregated transaction may only begin between transactions; nested aggregated
			// transactions are also begun from Idle, since included transactions complete before
			// the next one begins.
			if (this.State == CommandHistoryState.Idle)
			{
				aggregatedTransaction = true;
				aggregatedTransactionAccumulator.Open();
				var handleImpl = new AggregatedTransactionHandleImpl(this, displayName);
				aggregatedTransactionHandleStack.Push(handleImpl);

				if(transient)
				{
					if (log.IsInfoEnabled)
					{
						log.Info("Beginning transient transaction.");
					}

					lock (transientTransactionContextLock)
					{
						// The first transient transaction creates the outermost context and
						// registers its thread-safe view with the manager; later ones nest on top
						// of the current context.
						if (transientTransactionContext == null)
						{
							//We defer creating of the transient document because we need to take
							//a snapshot of all open views that originate from the master live document
							//to make sure the active snapshot document wont rely on any generations
							//that will dissapear after the snapshotdocumentmanager is destroyed.
							transientTransactionContext = OutermostTransientTransactionContext.Create(
								this, node, handleImpl);

							ThreadSafeTransientTransactionContext context = transientTransactionContext.ThreadSafeTransientTransactionContext;
							transientTransactionContextManager.Add(context);
						}
						else
						{
							transientTransactionContext = transientTransactionContext.CreateNested(this, 
								handleImpl);
						}
					}
				}

				return new AggregatedTransactionHandle(handleImpl, null);
			}
			else
			{
				throw this.InvalidState("BeginAggregatedTransaction");
			}
		}

		public TransientTransactionContextManager TransientTransactionContextManager
		{
			get { return transientTransactionContextManager; }
		}

		internal void ForceAggregatedTransactionsToUndoStack()
		{
			if (!aggregatedTransaction)
				return;
			aggregatedTransactionAccumulator.ForceAggregatedTransactionToUndoStack(undoRedoManager);
		}

		/// <summary>
		/// Commits an aggregated transaction.
		/// </summary>
		/// <param name="handle"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void CommitAggregatedTransaction(AggregatedTransactionHandleImpl handle)
		{
			applicationThread.ValidateOnApplicationThread();

			lock(transientTransactionContextLock)
			{
				// The transient context refuses to let the transaction it is bound to be
				// committed.
				if(transientTransactionContext != null)
				{
					transientTransactionContext.ValidateNotCommittingAssociatedTransaction(handle);
				}
			}

			if (aggregatedTransaction && this.State == CommandHistoryState.Idle)
			{
				if (this.aggregatedTransactionHandleStack.Peek() == handle)
				{
					this.aggregatedTransactionHandleStack.Pop();
                    // Closing returns the transaction collected for this handle; a nested
                    // aggregate hands it to the enclosing one, and only the outermost pushes the
                    // combined transaction as one undo entry.
                    Transaction transaction = aggregatedTransactionAccumulator.Close();
                    if (this.aggregatedTransactionHandleStack.Count == 0)
					{
						aggregatedTransaction = false;
						undoRedoManager.PushTransaction(handle.DisplayName, transaction, false, Guid.Empty);
						OnTransactionCompleted(false, false);
					}
					else
					{
						aggregatedTransactionAccumulator.AddTransaction(transaction);
					}
				}
				else
				{
					InvalidHandle();
				}
			}
			else
			{
				throw InvalidState("Commit");
			}
		}

		/// <summary>
		/// Rolls back an aggregated transaction. 
		/// </summary>
		/// <param name="handle"></param>
		/// <remarks>
		/// Deemed robust against exceptions in event handlers, etc.
		/// </remarks>
		[DoNotUseOutsideAssemblyAttribute]
		internal void RollbackAggregatedTransaction(AggregatedTransactionHandleImpl handle)
		{
			applicationThread.ValidateOnApplicationThread();

			Progress currentProgress = ProgressService.CurrentProgress;
			try
			{
				ProgressService.CurrentProgress = new IgnoringReportsProgress();
				if (aggregatedTransaction && this.State == CommandHistoryState.Idle)
				{
					// Only the innermost open aggregated handle may be rolled back, so aggregates
					// unwind in the reverse order from how they began.
					if (this.aggregatedTransactionHandleStack.Peek() == handle)
					{
						object busyProof = snapshotLock.Acquire();
						//Important to create the generation.
						this.SnapshotDocumentManager.StepGeneration();

						this.State = CommandHistoryState.RollbackingAggregated;
						ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);

						this.aggregatedTransactionHandleStack.Pop();

						TransientTransactionContext transient 
							= this.transientTransactionContext;

						using(Transaction transaction = aggregatedTransactionAccumulator.Close())
						{
							try
							{
								if (log.IsDebugEnabled)
								{
									int commandCount = transaction.Commands == null
										? 0
										: transaction.Commands.Count;
									log.DebugFormat("Rolling back aggregated transaction containing {0} commands.", commandCount);
								}

								externalEventAccumulator.Open();
								highlightPropertyChangedAccumulator.Open();
								undoRedoEventAccumulator.Open();
								try
								{
									transaction.UnexecuteCommands(undoRedoEventAccumulator);
									undoRedoEventAccumulator.Close().ProcessEventsEnqueuedByUndoRedoOrRollback(externalEventAccumulator, this.transientTransactionContext);
								}
								catch (Exception exception)
								{
									log.Error("Exception when unexecuting commands during a rollback of an aggregated transaction.", exception);
									// If undoing fails, the lock is released here; the outer
									// handler then returns the history to Idle.
									snapshotLock.Release(busyProof);
									throw;
								}
							}
							catch (Exception exception)
							{
								log.Error("Exception when rolling back an aggregated transaction.", exception);
								SetIdleState();
								throw;
							}

							// The transient context is undone only by the rollback of the
							// aggregated handle it is bound to; nested rollbacks leave it in
							// place.
							if(transient != null && transient.IsAssociatedWith(handle))
							{
								transient.RestoreDocumentState();
								transient.RestoreValiditySpans();
								// Release returns the enclosing context, or null for the outermost
								// one, so nested transient contexts unwind in the same order as
								// the handles.
								lock (transientTransactionContextLock)
								{
									transientTransactionContext = transient.Release();
									transient.ThreadSafeTransientTransactionContext.Close();
								}
								transient.RestoreMultiplexorState();							
							}

							// Events are raised after the transient state has been restored, so
							// listeners see the document as it was before the transient
							// transaction.
							ExecuteWithOnDemandDisabled(() => EndTransactionAndRaiseEventsOnUiThread(busyProof));

							if (this.aggregatedTransactionHandleStack.Count == 0)
								aggregatedTransaction = false;
						}

						InvokeAndClearAfterTransactionCompletedCallbacks();
						
						OnTransactionCompleted(false, false);

						// Any transient context captured at the start is notified here, after
						// events and completion handlers have run.
						if(transient != null)
						{
							//this must be called after the transient context
							//has been disassociated with the transaction -
							//we need a call back after all related transactions
							//have been rolled back
							transient.OnTransientTransactionCompleted();
						}
					}
					else
					{
						InvalidHandle();
					}
				}
				else
				{
					throw this.InvalidState("Rollback");
				}
			} 
			finally
			{
				ProgressService.CurrentProgress = currentProgress;
			}
		}

		/// <summary>
		/// Adds a highlight event to the <see cref="highlightPropertyChangedAccumulator"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="propertyName"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void EnqueueHighlightEvent(DocumentNode sender, PropertyName propertyName)
		{
			if (TraceLogger.IsTraceEnabled(log))
			{
				string message = Localization.Format("Node {0} enqueued highlight property changed event '{1}'.", sender, propertyName);
				TraceLogger.Trace(log, message);
			}

			// Highlight events may be queued only during execution or event raising; both paths
			// close the highlight queue afterwards.
			if (State == CommandHistoryState.RaisingEvents || State == CommandHistoryState.Executing)
			{
				var cp = new ChangedProperty(sender, propertyName, null, null);
				highlightPropertyChangedAccumulator.Add(cp);
			}
			else
			{
				throw new InvalidOperationException(Localization.Format("Raising API events is not allowed when CommandHistory is '{0}'", State.ToString()));
			}
		}

		/// <summary>
		/// Adds a callback that is notified when the outermost transaction is completing or rolled back.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal void AddTransactionCompletingCallback(ITransactionCompletingCallback callback)
		{
			switch (this.State)
			{
				case CommandHistoryState.Executing:
				case CommandHistoryState.SettingUpInternalEventHandlers:
					this.transactionCompletingCallbacks.Add(callback);
					break;

				default:
					throw this.InvalidState("AddTransactionCompletingCallback"); // Internal error

			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void AddInternalTransactionRollbackCallback(Action callback)
		{
			// Rollback callbacks are only recorded while an internal transaction that rolls back
			// on exception is open; otherwise they are ignored.
			if (this.onInternalTransactionRollbackCallbacks.Count > 0)
				this.onInternalTransactionRollbackCallbacks.Peek().Add(callback);
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void EnqueuePropertyChanged(ChangedProperty changedProperty)
		{
			if (this.State == CommandHistoryState.Executing)
			{
				internalEventAccumulator.Add(changedProperty);
			}
			else if (this.State == CommandHistoryState.Unexecuting 
				|| this.State == CommandHistoryState.Reexecuting
				|| this.State == CommandHistoryState.RollbackingAggregated
				|| this.State == CommandHistoryState.Rollbacking)
			{
				// During undo, redo and rollbacks, changes inside a transient transaction are not
				// reported to external listeners.
				if (transientTransactionContext == null)
				{
					externalEventAccumulator.Add(changedProperty);
				}
			}
			else
			{
				throw new InvalidOperationException(Localization.Format("Enqeueuing Internal events is not allowed when CommandHistory is '{0}'", State.ToString()));
			}
		}

		/// <summary>
		/// Setup setter invalidations that a command wants to be notified about.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="initiallyDirty"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void SetupInternalEventHandlers(DocumentNode node, bool initiallyDirty)
		{
			CommandHistoryState originalState = this.State;
			bool streamingProperty;
			// Setup is marked as streaming while executing or idle; during undo, redo or rollback
			// it is not, and BeginTransaction then refuses any non-internal transaction it tries
			// to open.
			switch (originalState)
			{
				case CommandHistoryState.Executing:
					streamingProperty = true;
					break;
				// invisble transactions OK
				case CommandHistoryState.Unexecuting:
				case CommandHistoryState.Reexecuting:
				case CommandHistoryState.Rollbacking:
				case CommandHistoryState.RollbackingAggregated:
					streamingProperty = false;
					break;
				// setter outside transaction, make an invisible one
				case CommandHistoryState.Idle:
					streamingProperty = true;
					break;
				default:
					throw this.InvalidState("SetupInternalEventHandlers");
			}

			// The temporary state lets AddTransactionCompletingCallback accept registrations made
			// during setup; the original state is always restored.
			this.State = CommandHistoryState.SettingUpInternalEventHandlers;
			try
			{
				// From Idle there is no open transaction info on this thread, so one is opened for
				// the setup and closed again afterwards.
				if (originalState == CommandHistoryState.Idle)
					ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
				node.InternalSetupInternalEventHandlers(streamingProperty
					//Only add to internalEventAccumulator if initially dirty.
					&& initiallyDirty);
			}
			finally
			{
				if (originalState == CommandHistoryState.Idle)
					ThreadTransactionInfo.Close();
				this.State = originalState;
			}

			if ((originalState == CommandHistoryState.Unexecuting || originalState == CommandHistoryState.Reexecuting) && this.transactionCompletingCallbacks.Count > 0)
				throw this.InvalidState("add transaction completing callback");
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void Transaction(UndoableCommandBase command)
		{
			this.InternalTransaction(command.DisplayName, delegate { this.Execute(command); });
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void Transaction(string displayName, Executor executor)
		{
			Robustness.ValidateArgumentNotNull("displayName", displayName);
			this.Transaction(executor, true, false, Guid.Empty, false);
		}
		
		internal IDisposable BeginTransientTransaction(DocumentNode node)
		{
			return BeginAggregatedTransaction("TransientTransaction", true, node);
		}

		/// <summary>
		/// Opens a real transaction.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal TransactionHandle BeginTransaction()
		{
			return this.BeginTransaction(true, false, Guid.Empty, false, true, false, false);
		}

		/// <summary>
		/// Performs a read operation resulting in a new live value of
		/// the property. There can be no parallel old value.
		/// </summary>
		/// <param name="executor"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal void ReadTransaction(Executor executor)
		{
			ValidateCurrentThreadMayStartTransaction();

			if (this.State == CommandHistoryState.Idle)
			{
				// Reading blocks new transactions through BeginTransaction until the read ends;
				// inside an existing transaction or event raising, the executor runs in the
				// current state.
				this.State = CommandHistoryState.Reading;
				ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
				try
				{
					executor();
				}
				finally
				{
					SetIdleState();
				}
			}
			else
			{
				executor();
			}
		}

		internal SnapshotReadValiditySpan ReadTransactionWithSpan(Executor executor)
		{
			SnapshotReadValiditySpan span = default(SnapshotReadValiditySpan);
			ValidateCurrentThreadMayStartTransaction();

			// A fresh limitation target collects the generations read; its span is taken in
			// finally, so a span is produced even if the read throws.
			var readLimitationTarget = new GenerationSpan(null, null, -1);
			try
			{
				if (this.State == CommandHistoryState.Idle)
				{
					this.State = CommandHistoryState.Reading;
					ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
					try
					{
						ThreadTransactionInfo.CurrentInfo.EvaluateWithLimitationTarget(readLimitationTarget, executor);
					}
					finally
					{
						SetIdleState();
					}
				}
				else
				{
					ThreadTransactionInfo info = ThreadTransactionInfo.CurrentInfo;
					// Limitation targets are not nested; reading with a span inside another
					// limited read is rejected.
					if (info.CurrentLimitationTarget != null)
					{
						throw new InvalidOperationException(
							"Attempt to read with a validity span when there is a current limitation target.");
					}
					info.EvaluateWithLimitationTarget(readLimitationTarget, executor);
				}
			}
			finally
			{
				span = readLimitationTarget.OnSnapshotReadCompleted();
			}
			return span;
		}

		/// <summary>
		/// Performs a read operation resulting in a new live value of the property. There can be no parallel old value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="valueReader"></param>
		[DoNotUseOutsideAssemblyAttribute]
		internal T ReadTransaction<T>(Node.ValueReader<T> valueReader)
		{
			this.ValidateCurrentThreadMayStartTransaction();

			if (this.State == CommandHistoryState.Idle)
			{
				this.State = CommandHistoryState.Reading;
				ThreadTransactionInfo.OpenLive(SnapshotDocumentManager);
				try
				{
					return valueReader();
				}
				finally
				{
					this.SetIdleState();
				}
			}
			return valueReader();
		}
		
		#region "Contract towards API"

		/// <summary>
		/// Clears the command stacks of the current <see cref="CommandHistory"/>.
		/// </summary>
		public void Clear()
		{
			applicationThread.ValidateOnApplicationThread();

			if (State == CommandHistoryState.Idle)
				undoRedoManager.Clear();
			else
				throw InvalidState("Clear");
		}

		/// <summary>
		/// Undoes one transaction using <see cref="CommandHistory.UndoCommand"/>.
		/// </summary>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.RollbackException">An exception occurred while undoing properties changed by the
		/// command. The command is rolled back but out-of-sync property changes may remain
		/// uneliminated from messages in queue.</exception>
		public void UndoCommand()
		{
			UndoCommand(1);
		}

		/// <summary>
		/// Undoes all transactions using UndoCommand.
		/// </summary>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.RollbackException">An exception occurred while undoing properties changed by the
		/// command. The command is rolled back but out-of-sync property changes may remain
		/// uneliminated from messages in queue.</exception>
		public void UndoAll()
		{
			// Undoing the whole stack is a single undo call for the stack count; an empty stack
			// gives n equal to 0.
			int n = undoRedoManager.UndoStack.Count;
			UndoCommand(n);
		}
		

		/// <summary>
		/// Undoes multiple transactions from the stack.
		/// </summary>
		/// <param name="n">Number of transactions to undo.</param>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.RollbackException">An exception occurred while undoing properties changed by the
		/// command. The command is rolled back but out-of-sync property changes may remain
		/// uneliminated from messages in queue.</exception>
		public void UndoCommand(int n)
		{
			ExecuteWithOnDemandDisabled(() => { undoRedoManager.UndoCommand(n); });
		}

		/// <summary>
		/// Redoes one transaction from the stack.
		/// </summary>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.RollbackException">An exception occurred while redoing properties changed by the
		/// command. The command is rolled back but out-of-sync property changes may remain
		/// uneliminated from messages in queue.</exception>
		public void RedoCommand()
		{
			RedoCommand(1);
		}

		/// <summary>
		/// Redoes multiple transactions from the stack.
		/// </summary>
		/// <param name="n">Number of transactions to redo.</param>
		/// <exception cref="Elteno.Dxp.Framework.DocumentModel.RollbackException">An exception occurred while redoing properties changed by the
		/// command. The command is rolled back but out-of-sync property changes may remain
		/// uneliminated from messages in queue.</exception>
		public void RedoCommand(int n)
		{
			ExecuteWithOnDemandDisabled(() => { undoRedoManager.RedoCommand(n); });
		}

		/// <summary>
		/// Returns true if it is possible to undo the last command.
		/// </summary>
		/// <returns></returns>
		public bool CanUndo()
		{
			// Undo and redo are unavailable while any aggregated transaction is open, because its
			// commands are not yet on the stack.
			return !this.IsInsideAnAggregatedTransaction() && undoRedoManager.UndoStack.Count > 0;
		}

		/// <summary>
		/// Returns true if the command history is currently executing an aggregated transaction.
		/// </summary>
		/// <returns>True if at least one aggregated transaction is open; otherwise false.</returns>
		public bool IsInsideAnAggregatedTransaction()
		{
			return aggregatedTransactionHandleStack.Count > 0;
		}

		/// <summary>
		/// Checks whether the command history is inside a <see cref="TransientTransactionContext"/>.
		/// </summary>
		/// <returns>The method returns false if the command is not executed within a transient transaction context.</returns>
		public bool IsInsideTransientTransaction()
		{
			lock(transientTransactionContextLock)
			{
				return transientTransactionContext != null;
			}
		}

		/// <summary>
		/// Returns true if it is possible to redo.
		/// </summary>
		/// <returns></returns>
		public bool CanRedo()
		{
			return !this.IsInsideAnAggregatedTransaction() && undoRedoManager.RedoStack.Count > 0;
		}

		/// <summary>
		/// Installs a handler to be invoked when active snapshot is exchanged for a new one.
		/// </summary>
		/// <param name="exchangeSnapshotCallback"></param>
		public void AddExchangeSnapshotCallback(Action exchangeSnapshotCallback)
		{
			lock (exchangeSnapshotCallbacks)
			{
				exchangeSnapshotCallbacks.Add(exchangeSnapshotCallback);
			}
		}

		/// <summary>
		/// Deinstalls a handler to be invoked when active snapshot is exchanged for a new one.
		/// </summary>
		/// <param name="exchangeSnapshotCallback"></param>
		public void RemoveExchangeSnapshotCallback(Action exchangeSnapshotCallback)
		{
			lock (exchangeSnapshotCallbacks)
			{
				exchangeSnapshotCallbacks.Remove(exchangeSnapshotCallback);
			}
		}

		/// <summary>
		/// Gets a unique id corresponding to all undo operations that have been made (undone or not).
		/// </summary>
		public Guid UndoStateId
		{
			get
			{
				return undoRedoManager.UndoStateId;
			}
		}

		/// <summary>
		/// Determines whether the command may be executed.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		/// <remarks>
		/// <para>A command may be executed when no command history is found for the target, or when
		/// the command history is idle or executing.</para>
		/// </remarks>
		public static bool CanDoCommand(object target)
		{
			CommandHistory commandHistory = FindInstance(target);
			// Executing is allowed so that commands can run nested inside an open transaction.
			return commandHistory == null || commandHistory.State == CommandHistoryState.Idle || commandHistory.State == CommandHistoryState.Executing;
		}

		private static CommandHistory FindInstance(object target)
		{
			IServiceProvider provider = target as IServiceProvider;
			if (provider != null)
			{
				return provider.GetService<CommandHistory>();
			}
			return target as CommandHistory;
		}

		public void Dispose()
		{
			if (disposed)
				return;
			// Finalization is suppressed even though no finalizer is shown.
			GC.SuppressFinalize(this);

			this.undoRedoManager.Dispose();
			this.snapshotDocumentManager.Dispose();
			if (masterLiveDocument != null)
			{
				// The history holds one reference to the master live document and gives it up
				// once; the disposed flag stops it from doing so twice.
				masterLiveDocument.DecreaseReferenceCount();
				masterLiveDocument = null;
			}
			disposed = true;
		}

		/// <summary>
		/// Records a document node Id for lookup.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="node"></param>
		internal void RecordDocumentNodeId(Guid id, DocumentNode node)
		{
			// Dictionary.Add throws if the id is already recorded.
			this.documentNodeIds.Add(id, node);
		}
		
		/// <summary>
		/// Removes a document node Id from lookup.
		/// </summary>
		/// <param name="id"></param>
		internal void RemoveDocumentNodeId(Guid id)
		{
			this.documentNodeIds.Remove(id);
		}

		/// <summary>
		/// Lookup a document node based on its object id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns>Null if the document node does not exist anymore, if not, the node object.</returns>
		internal DocumentNode LookupDocumentNode(Guid id)
		{
			DocumentNode node;
            // An unknown id leaves node at its default, so null is returned.
            this.documentNodeIds.TryGetValue(id, out node);
			return node;
		}

		/// <summary>
		/// Creates a snapshot which when committed by the transaction
		/// will promote its snapshot document to become the committed/live document.
		/// </summary>
		/// <typeparam name="TNode"></typeparam>
		/// <param name="node"></param>
		internal Snapshot<TNode> CreateTransactionSnapshot<TNode>(TNode node) where TNode : DocumentNode
		{
			applicationThread.ValidateOnApplicationThread();
			
			if (this.State != CommandHistoryState.Executing)
				throw ExceptionHelper.InvalidOperation("Attempt to create transaction snapshot in state '{0}'.", this.State);

			ThreadTransactionInfo threadTransactionInfo = ThreadTransactionInfo.GetCurrentInfoIfTransactionIsOpen();
			if (threadTransactionInfo == null)
				throw new InvalidOperationException("Attempt to create a transaction snapshot when no transaction is open");

			if (!threadTransactionInfo.OperatesOnLive)
				throw new InvalidOperationException("Attempt to create a transaction snapshot when reading a snapshot");

			if (threadTransactionInfo.CurrentRuntimePropertyValue != null)
				throw new InvalidOperationException("Attempt to create a transaction snapshot when evaluating a runtime property");

			switch (node.InternalNodeState)
			{
				case InternalNodeState.Attached:
				case InternalNodeState.Shared:
					// A transaction snapshot cannot be taken inside a transient transaction,
					// because the snapshot carries no transient context and so holds no reference
					// count.
					if (this.transientTransactionContext != null)
					{
						throw new InvalidOperationException(
							"Attempt to create a transaction snapshot inside a transient transaction");
					}
					var snapshotDocument = SnapshotDocumentManager.CreateSnapshotDocument(node,
						this);

					var snapshotNode = node.NodeInternals.CurrentSnapshot;
					var currentDocumentView = DocumentView.Current;
					var currentViewSnapshot = documentViewManager.CurrentSnapshot;
					//don't need to increase snapshot refCount, because committing transactions do not work when inside transient transaction
					ThreadSafeTransientTransactionContext context = null;
					var snapshot = new Snapshot<TNode>((TNode)snapshotNode,
						snapshotDocument, currentViewSnapshot, currentDocumentView, context, SessionOverrides.CurrentOverrides);
					// The generation is stepped after the snapshot is built, so later changes in
					// this transaction go to a new generation and the snapshot keeps seeing the
					// values from before them.
					SnapshotDocumentManager.StepGeneration();
					return snapshot;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to take a transaction snapshot of a node in state {0}.", node.InternalNodeState);
			}
		}

		/// <summary> 
		/// Creates a snapshot of the provided node.
		/// </summary>
		/// <typeparam name="TNode"></typeparam>
		/// <param name="node"></param>
		/// <param name="snapshotSuccededCallback">An optional delegate to be called back if locking the snapshot succeded. Can be used to do additional state operations.</param>
		[DoNotUseOutsideAssemblyAttribute]
		internal Snapshot<TNode> CreateSnapshot<TNode>(TNode node, Executor snapshotSuccededCallback)
			where TNode : DocumentNode
		{
			// Off the application thread inside a transient transaction, the snapshot comes from
			// the transient document instead of the live generations, and no lock is taken.
			if (!applicationThread.IsCurrentThreadApplicationThread)
			{
				lock (transientTransactionContextLock)
				{
					if (transientTransactionContext != null)
					{
						Node transientSnapshot;
						if (!transientTransactionContext.TryGetTransientSnapshot(node, out transientSnapshot))
							throw ExceptionHelper.InvalidOperation("Attempt to acquire snapshot from a node that didn't exist when the transient transaction was started.");

						var currentDocumentView = DocumentView.Current;
						var currentViewSnapshot = documentViewManager.CurrentSnapshot;
						var snapshot = new Snapshot<TNode>((TNode)transientSnapshot, transientTransactionContext
							.TransientSnapshotDocument, currentViewSnapshot, currentDocumentView, null, SessionOverrides.CurrentOverrides);

						if (snapshotSuccededCallback != null)
						{
							snapshotSuccededCallback();
						}
						return snapshot;
					}
				}
			}
			else
			{
				// On the application thread, snapshots are allowed only in states where the live
				// document is not being changed: while events are raised the transaction's
				// changes are complete and its snapshot lock released, and the web views' handlers
				// exchange their snapshots then.
				switch (this.State)
				{
					case CommandHistoryState.Idle:
					case CommandHistoryState.SettingUpInternalEventHandlers:
					case CommandHistoryState.RaisingEvents:
					case CommandHistoryState.RaisingHighlightEvents:
					case CommandHistoryState.RollbackingAggregated:
						// Acceptable states
						break;
					default:
						{
							throw ExceptionHelper.InvalidOperation("Attempt take snapshot on application thread in state '{0}'.", State);
						}
				}
			}

			
			// A worker thread waits here while a transaction, undo or redo holds the lock, so it
			// never snapshots a half-applied change.
			object busyProof = snapshotLock.Acquire();
			try
			{
				// After BeginDisposeOfDocument, snapshot requests return null instead of
				// referencing generations that are about to be destroyed.
				if (documentIsDisposing)
					return null; // No snapshot since the document is in the process of being disposed

				// Evaluate referenced snapshots
				switch (node.InternalNodeState)
				{
					case InternalNodeState.Detached:
					case InternalNodeState.Disposed:
						return null;

					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						var document = SnapshotDocumentManager.CreateSnapshotDocument(node,
							this);

						var snapshotNode = node.NodeInternals.CurrentSnapshot;
						var currentDocumentView = DocumentView.Current;
						var currentViewSnapshot = documentViewManager.CurrentSnapshot;
						ThreadSafeTransientTransactionContext context = null;
						//need to increase snapshot refCount even if we are not inside a transient transaction context
						//there is a scenario where we start a transient transaction and then open a file, opening the file takes 
						//place on a worker thread, after the transaction is committed the transient context is destroyed. This might happen
						//while we are importing the file, and we cannot let the transientcontext be destroyed because we need it for the 
						//import. so we increase the refCount.
						if(transientTransactionContext != null)
						{
							context = transientTransactionContext.ThreadSafeTransientTransactionContext;
							context.IncreaseSnapshotRefCount();
						}
						var snapshot = new Snapshot<TNode>((TNode)snapshotNode,
							document, currentViewSnapshot, currentDocumentView, context, SessionOverrides.CurrentOverrides);

						if (snapshotSuccededCallback != null)
						{
							//for making  additional stuff inside the snapshotlock such as incrementing readers of undoredo manager.
							snapshotSuccededCallback();
						}
						return snapshot;

					default:
						throw ExceptionHelper.InvalidOperation("Attempt to take snapshot of a node in state {0}.", node.InternalNodeState);

				}

			}
			finally
			{
				snapshotLock.Release(busyProof);
			}
		}

		/// <summary>
		/// Gets the snapshot document manager.
		/// </summary>
		internal SnapshotDocumentManager SnapshotDocumentManager
		{
			get
			{
				return snapshotDocumentManager;
			}
		}

		/// <summary>
		/// Gets the current generation.
		/// </summary>
		public static int CurrentGeneration
		{
			get
			{
				// This reads the history of the current session overrides; a null CommandHistory
				// there would throw.
				return SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;
			}
		}

		/// <summary>
		/// Gets whether the command history is currently executing a command
		/// </summary>
		public static bool IsExecuting
		{
			get
			{
				CommandHistory history = SessionOverrides.CurrentOverrides.CommandHistory;
				if (history != null)
				{
					if (history.State == CommandHistoryState.Executing)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the Undoable evaluator associated with the open document.
		/// </summary>
		public LazyUndoableEvaluator LazyUndoableEvaluator
		{
			get
			{
				return this.lazyUndoableEvaluator;
			}
		}

		/// <summary>
		/// Gets the DocumentViewManager associated with the open document.
		/// </summary>
		public DocumentViewManager LiveDocumentViewManager
		{
			get
			{
				return this.documentViewManager;
			}
		}


		/// <summary>
		/// Disable some functionality that will either stall the process or lead to
		/// de-references of broken snapshots.
		/// </summary>
		public void BeginDisposeOfDocument()
		{
			// The flag is set under the snapshot lock, so a snapshot already in progress completes
			// first and any later request sees the flag.
			object busyProof = this.snapshotLock.Acquire();
			try
			{
				this.documentIsDisposing = true;
			}
			finally
			{
				this.snapshotLock.Release(busyProof);
			}
		}

		#endregion // Contract towards API

		#region "Misc internal methods"

		/// <summary>
		/// Writes all the data from the undo and redo paged command stacks
		/// to disk and marks the document as containing all the commands.
		/// </summary>
		internal PersistedUndoRedoManager CreatePersistedUndoRedoManager()
		{
			// Open aggregated work is pushed to the undo stack first so the persisted stacks
			// contain it.
			ForceAggregatedTransactionsToUndoStack();
			undoRedoManager.PagedUndoStack.ForceToFile();
			undoRedoManager.PagedRedoStack.ForceToFile();
			return new PersistedUndoRedoManager(undoRedoManager);
		}

		/// <summary>
		/// Creates and add a the undo and redo paged command stack to the crash dump file.
		/// </summary>
		internal void CreateZipEntrysInCrashDump(ZipWriter zWriter)
		{
			undoRedoManager.PagedUndoStack.CreateZipEntrysInCrashDump(zWriter, "UndoStack");
			undoRedoManager.PagedRedoStack.CreateZipEntrysInCrashDump(zWriter, "RedoStack");
		}
		#endregion

		class OutermostTransactionHandle : TransactionHandle
		{
			private readonly object busyProof;
			private readonly bool oldHiding;
			private readonly bool sticky;
			private readonly Guid stickyGuid;
			private readonly bool isHighlight;
			private readonly IDisposable performanceLoggerHandle;

			public OutermostTransactionHandle(CommandHistory commandHistory, object busyProof, bool oldHiding, bool sticky, Guid stickyGuid, bool isHighlight)
				: base(commandHistory)
			{
				performanceLoggerHandle = PerformanceLogger.Begin("CommandHistory.OutermostTransaction");
				this.busyProof = busyProof;
				this.oldHiding = oldHiding;
				this.sticky = sticky;
				this.stickyGuid = stickyGuid;
				this.isHighlight = isHighlight;
				// The context created here is cleared by SetIdleState when the transaction
				// finishes.
				DocumentModel.TransactionContext.Create();
			}

			protected override void PerformCommit()
			{
				CommandHistory.CommitOutermostTransaction(busyProof, oldHiding, sticky, stickyGuid, isHighlight);
			}

			protected override void PerformRollback()
			{
				CommandHistory.RollbackOutermostTransaction(null, busyProof);
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				performanceLoggerHandle.DisposeIfNotNull();
			}
		}

		private class NestedTransactionHandle : TransactionHandle
		{
			private readonly bool oldHiding;

			public NestedTransactionHandle(CommandHistory commandHistory, bool oldHiding)
				: base(commandHistory)
			{
				this.oldHiding = oldHiding;
			}

			protected override void PerformCommit()
			{
				CommandHistory.CommitNestedTransaction(oldHiding);
			}

			protected override void PerformRollback()
			{
				CommandHistory.RollbackNestedTransaction();
			}
		}

		/// <summary>
		/// Represents an execution state of an internal transaction. When disposed with commit, 
		/// all internal events will be delayed until the last internal transaction is completed.
		/// However, the commands will be in the undo stack even if the transaction is nested.
		/// </summary>
		private class InternalTransactionHandle : TransactionHandle
		{
			private readonly TransactionHandle transactionHandle;
			private bool rollbackAtException;
			private readonly bool isOuterMostInternal;

			/// <summary>
			/// Creates a handle for an internal transaction, optionally wrapping the outermost transaction handle.
			/// </summary>
			public InternalTransactionHandle(CommandHistory commandHistory, TransactionHandle transactionHandle, bool isOuterMostInternal, bool rollbackAtException)
				: base(commandHistory)
			{
				this.transactionHandle = transactionHandle;
				this.isOuterMostInternal = isOuterMostInternal;
				this.rollbackAtException = rollbackAtException;
				// Each internal transaction that rolls back on exception has its own list of
				// rollback callbacks; on commit they move to the enclosing list so a later
				// rollback still runs them.
				if (this.rollbackAtException)
					this.CommandHistory.onInternalTransactionRollbackCallbacks.Push(new List<Action>());
			}

			protected override void PerformCommit()
			{
				try
				{
					CommandHistory.CommitInternalTransaction(isOuterMostInternal);
					if (rollbackAtException)
					{
						Stack<List<Action>> callbacks = CommandHistory.onInternalTransactionRollbackCallbacks;
						List<Action> actions = callbacks.Pop();
						if (callbacks.Count > 0)
							callbacks.Peek().AddRange(actions);
					}
					if (transactionHandle != null)
						transactionHandle.FlagForCommit();
				}
				finally
				{
					// The wrapped outermost handle is always disposed, committing only if the
					// internal commit succeeded and otherwise rolling back the whole outermost
					// transaction.
					if (transactionHandle != null)
						transactionHandle.Dispose();
				}
			}

			protected override void PerformRollback()
			{
				try
				{
					if (rollbackAtException)
					{
						CommandHistory.RollbackInternalTransaction(isOuterMostInternal);
						// Rollback callbacks run only after the commands have been undone.
						foreach (Action callback in CommandHistory.onInternalTransactionRollbackCallbacks.Pop())
							callback();
					}
					else
					{
						CommandHistory.CommitInternalTransactionWithoutRaisingInternalEvents(isOuterMostInternal);
					}
				}
				finally
				{
					if (transactionHandle != null)
						transactionHandle.Dispose();
				}
			}
		}

	}
}
