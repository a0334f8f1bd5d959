namespace Elteno.Dxp.Framework.ApplicationModel
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using log4net;
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Services;

	/// <summary>
	/// Defines the interface and a common implementation of a thread that can be used for
	/// applications executing on behalf of some client.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The thread represents a single server threads associated with a specific client.
	/// Unless the server is in stand-alone mode, it is part of a process that host threads
	/// associated with other clients. The thread should be kept about as long as there is
	/// a client application running on the associated client.
	/// </para>
	/// <para>
	/// The class supports invoking code synchronously and asynchronously on the application
	/// thread and starting new threads (so called worker threads) that impersonate the
	/// application thread but do not synchronize with it. To ensure that only one piece of
	/// code is executing on the application thread at any given time, it is necessary that
	/// synchronously invoked code periodically relinquishes the thread to allow other queued
	/// invocations or worker threads to take over the thread. The common implementation in
	/// <see cref="ApplicationThread"/> does not detect that this is necessary; this needs to be
	/// dealt with in derived classes.
	/// </para>
	/// <para>
	/// The class also implements a service provider used on the application thread. When running
	/// on the application thread, client code can use <see cref="AnalysisServices.GetService"/> to
	/// retrieve global (server-side) services and <see cref="DocumentView.GetService{T}()"/> to
	/// retrieve per-client (document) services.
	/// </para>
	/// </remarks>
	[ApiVersion("2.0")]
	public abstract class ApplicationThread
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationThread));

		[ThreadStatic]
		private static ApplicationThread applicationThreadOfCurrentThread;

		private readonly ApplicationThread.TaskCounter taskCounter;
		private Thread currentThread;
		private readonly ApplicationThreadSettings applicationThreadSettings;
		private ApplicationThreadDocumentViewExecutionInfo documentViewExecutionInfo;
		private AnalysisViewOverride analysisViewOverride;
		private volatile bool isStale;
		private bool webModal;

		/// <summary>
		/// <para>
		/// Invokes <paramref name="method"/> on the application thread. The method is called with
		/// the application thread's synchronization context and service provider set up.
		/// </para>
		/// <para>
		/// If this is called from the application thread, <paramref name="method"/> will be executed
		/// synchronously before returning.
		/// </para>
		/// </summary>
		/// <param name="method"></param>
		[ApiVersion("2.0")]
		public abstract void Invoke(ApplicationInvocation method);

		/// <summary>
		/// <para>
		/// Asynchronously invokes <paramref name="method"/> on the application thread. The method is called with
		/// the application thread's synchronization context and service provider set up.
		/// </para>
		/// </summary>
		/// <param name="method"></param>
		[ApiVersion("2.2.0")]
		public abstract void InvokeAsynchronously(ApplicationInvocation method);

		internal abstract void STAInvoke(ApplicationInvocation method);

		[Protected]
		internal abstract void InvokeOnUIThreadAndTransferTransactionStartPermission(ApplicationInvocation method);

		internal abstract void ExecutePromptingOperation(string title, string description, PromptingApplicationInvocation promptingApplicationInvocation);

		/// <summary>
		/// Gets the current <see cref="ApplicationThread"/> or <c>null</c> if there is none.
		/// </summary>
		internal static ApplicationThread ApplicationThreadOfCurrentThread
		{
			get
			{
				return applicationThreadOfCurrentThread;
			}
		}

		/// <summary>
		/// Counts a background task now; the returned continuation must run exactly once, or the
		/// count stays raised or later underflows.
		/// </summary>
		internal Action<Task<T>> ExecutionHandle<T>()
		{
			BackgroundTaskStart();
			Action<Task<T>> action = delegate (Task<T> task) {
				BackgroundTaskFinished();
			};
			return action;
		}

		/// <summary>
		/// Used to lock between operations that does not wish to be invoked while the document is in modal state.
		/// </summary>
		protected internal readonly object modalOperationLock = new object();

		[Protected]
		internal ApplicationThread(ApplicationThreadSettings applicationThreadSettings)
		{
			this.applicationThreadSettings = applicationThreadSettings;
			this.documentViewExecutionInfo = null;
			this.taskCounter = new ApplicationThread.TaskCounter();
			// Fires only when the total count crosses between zero and one, not on every change.
			this.taskCounter.EqualToZeroChanged += delegate {
				EventHandler taskCountChanged = this.TaskCountChanged;
				if (taskCountChanged != null)
				{
					taskCountChanged(this, EventArgs.Empty);
				}
			};
		}

		internal virtual void InvokeAsynchronously2(ApplicationInvocation method)
		{
			InvokeAsynchronously(method);
		}

		/// <summary>
		/// <para>
		/// Starts a new thread that runs in the context of the application thread, that
		/// is as if executed on the application thread. The code inside the worker thread
		/// can use <see cref="ApplicationThread.Invoke"/> to invoke code on the application
		/// thread.
		/// </para>
		/// <para>
		/// Typically, this method is used for long-running computations that must not block the
		/// user interface, or to run functionality in parallel with other parts of the application.
		/// </para>
		/// </summary>
		/// <param name="threadName">The name of the thread.</param>
		/// <param name="workerThreadExecutor">A delegate that is executed in the worker thread.</param>
		[ApiVersion("2.1.0")]
		public void ExecuteOnWorkerThread(string threadName, WorkerThreadExecutor workerThreadExecutor)
		{
			ExecuteOnWorkerThreadCore(threadName, workerThreadExecutor, ThreadPriority.Normal);
		}

		/// <summary>
		/// <para>
		/// Starts a new thread that runs in the context of the application thread, that
		/// is as if executed on the application thread. The code inside the worker thread
		/// can use <see cref="ApplicationThread.Invoke"/> to invoke code on the application
		/// thread.
		/// </para>
		/// <para>
		/// Typically, this method is used for long-running computations that must not block the
		/// user interface, or to run functionality in parallel with other parts of the application.
		/// </para>
		/// </summary>
		/// <param name="threadName">The name of the thread.</param>
		/// <param name="workerThreadExecutor">A delegate that is executed in the worker thread.</param>
		/// <param name="threadPriority">Specifies the thread's priority level.</param>
		[ApiVersion("2.1.0")]
		public void ExecuteOnWorkerThread(string threadName, WorkerThreadExecutor workerThreadExecutor, ThreadPriority threadPriority)
		{
			ExecuteOnWorkerThreadCore(threadName, workerThreadExecutor, threadPriority);
		}

		internal void SafeExecuteOnWorkerThread(string threadName, WorkerThreadExecutor workerThreadExecutor)
		{
			ExecuteOnWorkerThreadCore(threadName, delegate {
				try
				{
					workerThreadExecutor();
				}
				catch (Exception ex)
				{
					if (Log.IsWarnEnabled)
					{
						Log.Warn(StringExtensionMethods.Printf("SafeExecuteOnWorkerThread: Exception during execution of '{0}'.", new object[] {
							threadName
						}), ex);
					}
				}
			}, ThreadPriority.Normal);
		}

		[Protected]
		internal virtual void ExecuteOnWorkerThreadCore(string threadName, WorkerThreadExecutor workerThreadExecutor, ThreadPriority threadPriority)
		{
			// Under a debugger all worker threads run at normal priority.
			if (Debugger.IsAttached)
			{
				threadPriority = ThreadPriority.Normal;
			}
			// Counted before queuing so the task is pending from the caller's view even before a
			// pool thread picks it up; the failure branch below undoes it.
			BackgroundTaskStart();
			// Captured on the calling thread, because the pool thread has no current document view
			// of its own.
			DocumentView unsafeCurrent = DocumentView.UnsafeCurrent;
			if (!ThreadPool.QueueUserWorkItem(delegate {
				// Pool threads are reused, so the original priority is restored in the finally
				// block, and only a thread without a name takes one (a name can be set once).
				ThreadPriority priority = Thread.CurrentThread.Priority;
				Thread.CurrentThread.Priority = threadPriority;
				if (Thread.CurrentThread.Name == null)
				{
					Thread.CurrentThread.Name = threadName;
				}
				try
				{
					applicationThreadSettings.Impersonate(delegate {
						DocumentView.Use(unsafeCurrent, () => workerThreadExecutor());
					});
				}
				finally
				{
					Thread.CurrentThread.Priority = priority;
					BackgroundTaskFinished();
				}
			}))
			{
				BackgroundTaskFinished();
				throw ExceptionHelper.InvalidOperation("Failed to get thread from thread pool for worker thread.");
			}
		}

		internal AnalysisViewOverride AnalysisViewOverride
		{
			get
			{
				return this.analysisViewOverride;
			}
			set
			{
				this.analysisViewOverride = value;
			}
		}

		internal ApplicationThreadSettings ApplicationThreadSettings
		{
			get
			{
				return this.applicationThreadSettings;
			}
		}

		internal ApplicationThreadDocumentViewExecutionInfo DocumentViewExecutionInfo
		{
			get
			{
				return this.documentViewExecutionInfo;
			}
			set
			{
			    this.documentViewExecutionInfo = value;
			}
		}

		internal virtual string AnalysisInstanceId
		{
			get
			{
			    return string.Empty;
			}
		}

		internal virtual string SessionId
		{
			get
			{
			    return string.Empty;
			}
		}

		internal virtual string LibraryEntryId
		{
			get
			{
			    return string.Empty;
			}
		}

		internal virtual string AnalysisPath
		{
			get
			{
			    return string.Empty;
			}
		}

		internal event EventHandler OnReturningApplicationThread;

		internal event EventHandler ApplicationThreadIdle;

		internal event EventHandler TaskCountChanged;

		internal void ApplicationEnterModal()
		{
			Log.Debug("Entering modal operation");
			lock (this.modalOperationLock)
			{
				this.webModal = true;
			}
		}

		internal void ApplicationExitModal()
		{
			Log.Debug("Exiting modal web operation");
			lock (this.modalOperationLock)
			{
				this.webModal = false;
				// Wakes every thread that waits on the lock for the modal operation to end.
				Monitor.PulseAll(this.modalOperationLock);
			}
		}

		internal bool IsModal()
		{
			bool result;
			lock (this.modalOperationLock)
			{
				result = this.webModal;
			}
			return result;
		}

		internal static void ValidateCurrentThreadIsApplicationThread()
		{
			if (ApplicationThreadOfCurrentThread == null)
			{
				ThrowNotOnApplicationThread();
			}
		}

		internal virtual void InvokeButWaitIfModalOperationIsRunning(ApplicationInvocation invocation)
		{
			ValidateNotOnApplicationThread();
			Invoke(invocation);
		}

		internal ApartmentState GetApartmentState()
		{
			if (this.currentThread != null)
			{
				return this.currentThread.GetApartmentState();
			}
			return ApartmentState.Unknown;
		}

		[Protected]
		internal void ReleaseApplicationThread()
		{
			ValidateOnApplicationThread();
			lock (this)
			{
				if (this.currentThread != Thread.CurrentThread)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to release the ApplicationThread from the current thread although there is no such association.");
				}
				this.currentThread = null;
			}
			applicationThreadOfCurrentThread = null;
		}

		[Protected]
		internal void AcquireApplicationThread()
		{
			lock (this)
			{
				// Rejects acquiring while any thread, including this one, holds the association.
				if (this.currentThread != null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to associate the ApplicationThread with the current thread although the ApplicationThread is already associated to another thread.");
				}
				this.currentThread = Thread.CurrentThread;
			}
			applicationThreadOfCurrentThread = this;
		}

		internal void AssociateToCurrentThread(Executor executor)
		{
			lock (this)
			{
				if (this.currentThread != null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to associate the ApplicationThread with the current thread although the ApplicationThread is already associated to another thread.");
				}
				this.currentThread = Thread.CurrentThread;
			}
			// Saves the previous thread-static value so nested association on the same OS thread
			// restores the outer application thread.
			ApplicationThread applicationThreadOfCurrentThread = ApplicationThread.applicationThreadOfCurrentThread;
			ApplicationThread.applicationThreadOfCurrentThread = this;
			try
			{
				this.applicationThreadSettings.Impersonate(delegate {
					executor();
				});
			}
			finally
			{
				ApplicationThread.applicationThreadOfCurrentThread = applicationThreadOfCurrentThread;
				lock (this)
				{
					this.currentThread = null;
				}
			}
		}

		internal void AssociateAndImpersonate(Action action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			AssociateAndImpersonate(delegate {
				action();
				return true;
			});
		}

		internal T AssociateAndImpersonate<T>(Func<T> action)
		{
			AcquireApplicationThread();
			T result;
			try
			{
				result = this.applicationThreadSettings.Impersonate<T>(action);
			}
			finally
			{
				ReleaseApplicationThread();
			}
			return result;
		}

		/// <summary>
		/// Applies the thread settings and services of this application thread to the current thread
		/// </summary>
		/// <param name="action">Action delegate to be invoked while running on this application thread</param>
		internal void UnsafeBorrowApplicationThreadAndImpersonate(Action action)
		{
			// Binds without AcquireApplicationThread and skips the already-applied check, so it
			// can run while another thread owns this application thread.
			ApplicationThread applicationThreadOfCurrentThread = ApplicationThread.applicationThreadOfCurrentThread;
			ApplicationThread.applicationThreadOfCurrentThread = this;
			try
			{
				this.ApplicationThreadSettings.ImpersonateWithNoCheck(action);
			}
			finally
			{
				ApplicationThread.applicationThreadOfCurrentThread = applicationThreadOfCurrentThread;
			}
		}

		internal void ExecuteOnCallingThread(Executor executor)
		{
			this.ApplicationThreadSettings.Impersonate(delegate {
				executor();
			});
		}

		internal void ValidateOnApplicationThread()
		{
			if (!IsCurrentThreadApplicationThread)
			{
				ThrowNotOnApplicationThread();
			}
		}

		internal void ValidateNotOnApplicationThread()
		{
			if (IsCurrentThreadApplicationThread)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to perform an operation on the application thread.");
			}
		}

		internal bool IsCurrentThreadApplicationThread
		{
			get
			{
				return ApplicationThreadOfCurrentThread == this;
			}
		}

		internal bool IsStale
		{
			get
			{
				return isStale;
			}
		}

		internal void BindToApplication(IAnalysisApplication application)
		{
			ValidateOnApplicationThread();
			this.applicationThreadSettings.AnalysisApplication = application;
			// Sets the provider directly as well, because the settings were already applied to
			// this thread before the application was bound.
			AnalysisServices.CurrentServiceProvider = application;
		}

		internal virtual void UnhandledWorkerThreadException(Exception ex)
		{
			// Abort and cancellation are treated as normal worker termination and swallowed;
			// anything else goes to the crash handler and is rethrown wrapped.
			if (!ExceptionHelper.IsOfType(typeof(ThreadAbortException), ex) && !ExceptionHelper.IsOfType(typeof(OperationCanceledException), ex))
			{
				IServiceProvider currentServiceProvider = AnalysisServices.CurrentServiceProvider;
				if (currentServiceProvider != null)
				{
					ICrashHandler service = AnalysisServices.GetService<ICrashHandler>();
					if (service != null)
					{
						service.HandleCrash(currentServiceProvider, ex);
					}
				}
				throw ExceptionHelper.TargetInvocation(ex);
			}
		}

		internal void BackgroundTaskStart()
		{
			this.taskCounter.BackgroundTaskStart();
		}

		protected void InvokeEnqueued()
		{
			this.taskCounter.InvokeEnqueued();
		}

		internal void InvokeFinished()
		{
			// Raised on every finished invocation; the idle event only when that invocation count
			// drops to zero, even if background tasks remain.
			this.OnReturningApplicationThread?.Invoke(this, new EventArgs());
			if (this.taskCounter.InvokeFinished() == 0)
			{
				this.ApplicationThreadIdle?.Invoke(this, new EventArgs());
			}
		}

		internal int TaskCount
		{
			get
			{
				return this.taskCounter.TaskCount;
			}
		}

		internal void GetTaskCounters(out int backgroundTaskCount, out int invocationCount)
		{
			this.taskCounter.GetCounters(out backgroundTaskCount, out invocationCount);
		}

		internal void BackgroundTaskFinished()
		{
			this.taskCounter.BackgroundTaskEnd();
		}

		internal void MarkAsStale()
		{
			this.isStale = true;
		}

		private static void ThrowNotOnApplicationThread()
		{
			throw ExceptionHelper.InvalidOperation("Attempt to perform an operation on an incorrect thread. Use ApplicationThread.Invoke() to invoke into the application thread.");
		}

		/// <summary>
		/// Counts queued invocations and background tasks separately; decrementing either below
		/// zero throws instead of going negative.
		/// </summary>
		private class TaskCounter
		{
			private int backgroundTaskCount;
			private int invocationCount;

			public event EventHandler EqualToZeroChanged;

			public int TaskCount
			{
				get
				{
					int result;
					lock (this)
					{
						result = this.backgroundTaskCount + this.invocationCount;
					}
					return result;
				}
			}

			internal void GetCounters(out int backgroundTasks, out int invocations)
			{
				lock (this)
				{
					backgroundTasks = this.backgroundTaskCount;
					invocations = this.invocationCount;
				}
			}

			internal void BackgroundTaskStart()
			{
				UpdateCounter(false, true);
			}

			internal void BackgroundTaskEnd()
			{
				UpdateCounter(false, false);
			}

			internal void InvokeEnqueued()
			{
				UpdateCounter(true, true);
			}

			internal int InvokeFinished()
			{
				return UpdateCounter(true, false);
			}

			private int UpdateCounter(bool updateInvocations, bool risingEdge)
			{
				Func<int, string, int> stepCounter = delegate(int counter, string errorMsg) {
					if (risingEdge)
					{
						return counter + 1;
					}
					if (counter <= 0)
					{
						throw ExceptionHelper.InvalidOperation(errorMsg);
					}
					return counter - 1;
				};
				int updatedCount;
				int totalCount;
				lock (this)
				{
					if (updateInvocations)
					{
						updatedCount = (this.invocationCount = stepCounter(this.invocationCount, "Negative number of application thread invocations."));
					}
					else
					{
						updatedCount = (this.backgroundTaskCount = stepCounter(this.backgroundTaskCount, "Negative number of background tasks."));
					}
					totalCount = this.backgroundTaskCount + this.invocationCount;
				}
				// On increment a total of 1 means the count just left zero; on decrement a total
				// of 0 means it just reached zero. The event is raised outside the lock.
				if (totalCount == (risingEdge ? 1 : 0))
				{
					EventHandler equalToZeroChanged = this.EqualToZeroChanged;
					if (equalToZeroChanged != null)
					{
						equalToZeroChanged(this, EventArgs.Empty);
					}
				}
				// Returns the updated single counter, not the total; InvokeFinished compares it
				// with zero.
				return updatedCount;
			}
		}
	}
}
