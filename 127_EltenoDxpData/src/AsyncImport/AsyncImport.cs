using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Data.AsyncImport {
    /// <summary>
    /// Contains a method to execute a function on a background thread tree.
    /// </summary>
    internal static class AsyncExecutor {
        /// <summary>
        /// Executes the specified action on a background thread tree.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public static void Execute(PromptService promptService, [InstantHandle] Action<AsyncTree> action) {
            DoWork<object>(promptService, delegate(AsyncTree root) {
                action(root);
                return null;
            });
        }

        /// <summary>
        /// Executes the specified function on a background thread tree.
        /// </summary>
        /// <param name="action">The function to execute.</param>
        /// <returns>The result of the function.</returns>
        public static T Execute<T>(PromptService promptService, [InstantHandle] Func<AsyncTree, T> action) {
            return DoWork(promptService, action);
        }

        /// <summary>
        /// Executes the specified function on a background thread tree.
        /// </summary>
        /// <param name="action">The function to execute.</param>
        /// <returns>The result of the function.</returns>
        public static T Execute<T>(PromptService promptService, [InstantHandle] Func<AsyncTree, AsyncTree.AsyncResult<T>> action) {
            return DoWork(
                promptService,
                delegate(AsyncTree root) {
                    // Result blocks the background task until the returned operation has finished,
                    // so Execute returns its value rather than a pending result.
                    return action(root).Result;
                });
        }

        /// <summary>
        /// Executes the specified function from a background thread, so that it can be called from a thread other
        /// than the ApplicationThread. This method will block until the function has finished executing.
        /// The thread will also be exposed to Prompt Service so that prompts work.
        /// </summary>
        /// <param name="action">The function to execute.</param>
        /// <returns>The result of the function.</returns>
        public static T ExecuteFromBackgroundThread<T>([InstantHandle] Func<AsyncTree, AsyncTree.AsyncResult<T>> action) {
            // Callers on the application thread must use Execute instead, because it keeps prompts
            // working while it waits.
            if (ApplicationThread.ApplicationThreadOfCurrentThread != null) {
                throw new InvalidOperationException("Method should not be called from ApplicationThread.");
            }

            // The settings come from the application thread service, since this thread has no
            // application thread of its own.
            ApplicationThreadSettings applicationThreadSettings = AnalysisServices.GetService<ApplicationThread>().ApplicationThreadSettings;
            AsyncTree root = new AsyncTree(ProgressService.CurrentProgress, applicationThreadSettings);

            try {
                // This runs on the calling thread and does not pump prompt requests. Child
                // operations still inherit the current progress and the application thread's
                // settings.
                return AsyncTree.PerformOperationAndWaitForChildren(operation: delegate(AsyncTree tree) {
                                                                                   return action(tree).Result;
                                                                               },
                                                                    subTree: root);
            } catch (AggregateException ae) {
                ThrowFirstMeaningfulExceptionOrCancelled(ae);
            }

            // This is reached only if no exception is thrown, because
            // ThrowFirstMeaningfulExceptionOrCancelled never returns.
            return default(T);
        }

        /// <summary>
        /// Executes the specified function by introducing asynchrony at every level of the tree.
        /// </summary>
        /// <param name="action">The function to execute.</param>
        /// <returns>The result of the function.</returns>
        private static T DoWork<T>(PromptService promptService, [InstantHandle] Func<AsyncTree, T> action) {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            ApplicationThreadSettings applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

            IAsyncPromptServiceHandler promptServiceHandler = promptService.GetAsyncPromptServiceHandler();

            try {
                Progress mainProgress = ProgressService.CurrentProgress;
                AsyncTree root = new AsyncTree(mainProgress, applicationThreadSettings);
                Func<AsyncTree, T> myAction = delegate(AsyncTree tree) {
                    // The progress and application thread settings are captured here, on the
                    // application thread, and set again inside the task. This lets
                    // ProgressService.CurrentProgress and the settings resolve on the background
                    // thread the same way they do for the caller.
                    var task = new Task<T>(() => TaskExtensionMethods.SetCurrentProgressAndApplicationThreadSettings(mainProgress, applicationThreadSettings, () => action(tree)), TaskCreationOptions.LongRunning);

                    task.Start();

                    object lockObject = new object();
                    bool done = false;
                    
                    // The continuation runs synchronously as the task completes. It sets the flag
                    // and pulses under the same lock the loop uses, so a completion can never fall
                    // between the loop's check and its wait.
                    task.ContinueWith(delegate(Task<T> t) {
                        lock (lockObject) {
                            done = true;
                            Monitor.PulseAll(lockObject);
                        }

                        return t;
                    }, TaskContinuationOptions.ExecuteSynchronously);

                    // Prompt requests are consumed before every check. This keeps them flowing
                    // both while the task is still running and in the same pass that sees it
                    // finish.
                    while (true) {
                        if (promptServiceHandler != null) {
                            promptServiceHandler.ConsumePromptRequests();
                        }

                        
                        lock (lockObject) {
                            if (done) {
                                // If the action threw, Result rethrows it wrapped in an
                                // AggregateException. PerformOperationAndWaitForChildren collects
                                // it from there.
                                return task.Result;
                            }
                            // The 50 ms timeout wakes the loop to handle prompts even when no
                            // completion pulse arrives. Without it, a prompt raised mid-work would
                            // wait until the task ended.
                            Monitor.Wait(lockObject, 50);                            
                        }
                    }
                };
                    
                return AsyncTree.PerformOperationAndWaitForChildren(myAction, root);
            } catch (AggregateException ae) {
                ThrowFirstMeaningfulExceptionOrCancelled(ae);
            }

            return default(T);
        }

        /// <summary>
        /// This method always throws. Cancellations are skipped so the first real failure is
        /// reported instead of a CanceledException caused by that same failure. If every exception
        /// is a cancellation, the first one is reported.
        /// </summary>
        private static void ThrowFirstMeaningfulExceptionOrCancelled(AggregateException ae) {
            ReadOnlyCollection<Exception> innerExceptions = ae.Flatten().InnerExceptions;

            foreach (Exception exception in innerExceptions) {
                if (exception is CanceledException) {
                    continue;
                }

                throw new TargetInvocationException(exception);
            }

            throw new TargetInvocationException(innerExceptions[0]);
        }
    }

    /// <summary>
    /// Contains information about data that has been loaded async, in the main import.
    /// </summary>
    internal class AsyncLoadInfo
    {
        /// <summary>
        /// The dictionary is a copy made on the application thread, so later changes to the
        /// caller's dictionary do not affect lookups here.
        /// </summary>
        private readonly Dictionary<LoadableEntity, DataTable> entityToTable;
        private readonly object lockObject = new object();
        private readonly HashSet<Guid> producersWithNewData = new HashSet<Guid>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncLoadInfo"/> class.
        /// </summary>
        internal AsyncLoadInfo(Dictionary<LoadableEntity, DataTable> entityToTable) {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            this.entityToTable = new Dictionary<LoadableEntity, DataTable>(entityToTable);
        }

        
        /// <summary>
        /// Marks that the specified producer has loaded new data.
        /// </summary>
        internal void SetTreeProducerHasNewData(Guid producerId) {
            lock (lockObject) {
                producersWithNewData.Add(producerId);
            }
        }

        /// <summary>
        /// Determines whether the specified data set has loaded new tree data.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified data set has loaded new tree data; otherwise, <c>false</c>.
        /// </returns>
        internal bool HasLoadedNewTreeData(DataTable table) {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            lock (lockObject) {
                return HasLoadedNewTreeDataImpl(table);
            }
        }

        internal bool ShouldTagsBeCalculated(LoadableEntity tagsEntity) {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            lock (lockObject) {
                // The tags entity must be present in the dictionary given to the constructor.
                // Otherwise the indexer throws KeyNotFoundException.
                return HasLoadedNewTreeDataImpl(entityToTable[tagsEntity]);
            }
        }

        private bool HasLoadedNewTreeDataImpl(DataTable table) {
            // A table that embeds all of its source data never reports new tree data, whichever
            // producers have been marked.
            if (table.EmbedAllSourceData()) {
                return false;
            }

            // The result is true as soon as any one of the table's producers has been marked. With
            // no producers, the result is false.
            return table.Producers.Select(p => p.DocumentNodeId).Any(producersWithNewData.Contains);
        }
    }
	
    /// <summary>
    /// Represents a node in the background thread tree. Allows sub operations to be executed, and gives
    /// a new back ground thread tree node in return. This result can also be waited for, or used as
    /// dependencies for other sub operations to make sure that the asynchronous execution order is correct.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class AsyncTree : ProgressHandler {
        private readonly Progress mainProgress;
        private readonly ApplicationThreadSettings applicationThreadSettings;
        private readonly object lockObject = new object();

        private readonly List<Task> children = new List<Task>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncTree"/> class.
        /// </summary>
        internal AsyncTree(Progress mainProgress, ApplicationThreadSettings applicationThreadSettings) {
            this.mainProgress = mainProgress;
            this.applicationThreadSettings = applicationThreadSettings;
        }

        /// <summary>
        /// Performs the specified operation and then waits for all sub tasks to finish.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="subTree">The sub tree.</param>
        internal static T PerformOperationAndWaitForChildren<T>(Func<AsyncTree, T> operation, AsyncTree subTree) {
            // Children are always awaited, even when the operation fails, so no child task is
            // still running when this method returns or throws.
            T result = default(T);

            // The set compares by reference. The same exception object can arrive twice, once
            // through the operation, for example by reading a child's Result, and once through
            // WaitForChildren. It is reported only once.
            HashSet<Exception> exceptionSet = new HashSet<Exception>(ReferenceEqualityComparer<Exception>.Default);

            try {
                result = operation(subTree);
            } catch (AggregateException ae) {
                exceptionSet.AddRange(ae.Flatten().InnerExceptions);

                // A failure cancels the progress the tree was given. For a normal tree this is the
                // main progress, which stops sibling work that watches it before the children are
                // awaited.
                subTree.CancelMainProgress();
            } catch (Exception ex) {
                exceptionSet.Add(ex);

                subTree.CancelMainProgress();
            }

            try {
                // WaitForChildren only waits for children registered when it takes its snapshot.
                subTree.WaitForChildren();
            } catch (AggregateException ae) {
                exceptionSet.AddRange(ae.Flatten().InnerExceptions);
            }

            if (exceptionSet.Count > 0) {
                // Operation and child failures are combined into one AggregateException, so the
                // caller sees all of them together.
                throw new AggregateException(exceptionSet);
            }

            return result;
        }

        /// <summary>
        /// Performs a subtask that does not begin executing until the specified dependencies are completed.
        /// </summary>
        /// <param name="title">The title of the sub progress.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="dependencies">dependencies.</param>
        /// <returns>AsyncTree result.</returns>
        internal override AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(string title, Func<ProgressHandler, T> operation, params AsyncResult[] dependencies) {
            Progress subProgress = CreateSubProgress(title);
            List<MonitorableProgress> progressesForDependencies = new List<MonitorableProgress>();

            foreach (AsyncResult dependency in dependencies) {
                progressesForDependencies.AddRange(dependency.GetProgresses());
            }

            return ExecuteDeferredAsyncSubOperation(subProgress, operation, progressesForDependencies, dependencies);
        }

        /// <summary>
        /// Performs a subtask that does not begin executing until the specified dependencies are completed.
        /// </summary>
        /// <param name="subProgress">Sub progress display.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="dependencies">dependencies.</param>
        /// <returns>AsyncTree result.</returns>
        internal override AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(Progress subProgress, Func<ProgressHandler, T> operation, List<MonitorableProgress> progressesForDependencies, params AsyncResult[] dependencies) {
            AsyncTree subTree = new AsyncTree(mainProgress, applicationThreadSettings);

            // Every dependency must already be a child of this tree. A result from another tree,
            // or one that was never registered, is rejected.
            List<Task> dependantTasks = new List<Task>(from d in dependencies select ((IInternalAsyncResult)d).Task);

            HashSet<Task> childrenReferences;

            lock (lockObject) {
                // The children are copied under the lock, so the dependency check does not hold
                // the lock while it runs.
                childrenReferences = new HashSet<Task>(children, ReferenceEqualityComparer<Task>.Default);
            }

            foreach (Task currentDependency in dependantTasks) {
                if (!childrenReferences.Contains(currentDependency)) {
                    throw new InvalidOperationException("Dependency not in children.");
                }
            }

            // The deferred operation starts only after every dependency has completed. If any
            // dependency failed, its exception is rethrown here and the operation never runs. The
            // failure then reaches WaitForChildren through this task.
            Task<T> asyncParentTask = Task.WhenAll(dependantTasks).ContinueWithProgress(delegate(Task t) {
                                                                                            if (t.Exception != null) {
                                                                                                throw t.Exception;
                                                                                            }
                                                                                            return subProgress.Start(() => PerformOperationAndWaitForChildren(operation, subTree));
                                                                                        },
                                                                                        subProgress,
                                                                                        applicationThreadSettings);

            lock (lockObject) {
                // Registering the task as a child lets later sub-operations use this result as a
                // dependency, and lets WaitForChildren wait for it.
                children.Add(asyncParentTask);
            }

            return new AsyncResult<T>(asyncParentTask, subProgress, progressesForDependencies, this);
        }

        /// <summary>
        /// Performs an immediately started task.
        /// </summary>
        /// <param name="title">The sub progress display title.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>AsyncTree result.</returns>
        internal override AsyncResult<T> ExecuteAsyncSubOperation<T>(string title, Func<ProgressHandler, T> operation) {
            Progress subProgress = CreateSubProgress(title, true);
            return ExecuteAsyncSubOperation(subProgress, operation, false, new List<MonitorableProgress>());
        }

        /// <summary>
        /// Performs an immediately started task, returning null instead if an exception was thrown in the operation.
        /// This can be used when activating a new tree and the activation might fail, and in which case the returned
        /// TreeActivationInfo in the tree activation failed event will be null. Other exceptions are still treated
        /// as exceptions and not as normal program flow.
        /// </summary>
        /// <param name="title">The sub progress display title.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>AsyncTree result.</returns>
        internal AsyncResult<T> ExecuteAsyncSubOperationReturningNullOnException<T>(string title, Func<AsyncTree, T> operation) where T : class {
            Progress subProgress = CreateSubProgress(title, true);
            return ExecuteAsyncSubOperation(subProgress, operation, true, new List<MonitorableProgress>());
        }

        /// <summary>
        /// Performs an immediately started task.
        /// </summary>
        /// <param name="progressToWrap">The progress to wrap.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>AsyncTree result.</returns>
        internal override AsyncResult<T> ExecuteAsyncSubOperationWithWrappedProgress<T>(MonitorableProgress progressToWrap, List<MonitorableProgress> progressesForDependencies, Func<ProgressHandler, T> operation) {
            Progress subProgress = CreateWrappedSubProgress(progressToWrap);
            return ExecuteAsyncSubOperation(subProgress, operation, false, progressesForDependencies);
        }

        /// <summary>
        /// Create a finished sub operation. This can be used to avoid a wait in future tree operations.
        /// </summary>
        /// <returns>A finished AsyncResult.</returns>
        internal AsyncResult CreateFinishedInvisibleSubOperation() {
            // The task is already complete. Registering it as a child lets it pass the dependency
            // check in ExecuteDeferredAsyncSubOperation without causing any wait.
            var tcs = new TaskCompletionSource<object>();
            tcs.SetResult(null);
            Task task = tcs.Task;

            lock (lockObject) {
                children.Add(task);
            }

            return new AsyncResult(task);
        }

        /// <summary>
        /// Performs an immediately started task.
        /// </summary>
        /// <param name="subProgress">Subprogress display.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="nullOnException">If set to <c>true</c>, resolving the task will return null if the
        /// operation throws an exception, instead of having the exception thrown again when calling
        /// WaitForChildren or accessing the task dependency.</param>
        /// <returns>AsyncTree result.</returns>
        private AsyncResult<T> ExecuteAsyncSubOperation<T>(Progress subProgress, Func<AsyncTree, T> operation, bool nullOnException, List<MonitorableProgress> progressesForDependencies) where T : class {
            // When nullOnException is set, a failure cancels only this operation's own sub
            // progress, leaving the rest of the import running. Otherwise it cancels the shared
            // main progress.
            Progress progressToCancelOnFailure = nullOnException ? subProgress : mainProgress;
            AsyncTree subTree = new AsyncTree(progressToCancelOnFailure, applicationThreadSettings);

            Task<T> asyncTask = new Task<T>(() =>
                                            { return TaskExtensionMethods.SetCurrentProgressAndApplicationThreadSettings(subProgress, applicationThreadSettings, () =>
                                                { return subProgress.Start(() =>
                                                    {
                                                        try {
                                                            return PerformOperationAndWaitForChildren(operation, subTree);
                                                        } catch {
                                                            if (nullOnException) {
                                                                return default(T);
                                                            }

                                                            throw;
                                                        }
                                                    });
                                                }); },
                                            TaskCreationOptions.LongRunning);

            // The task is registered as a child before it starts, so a WaitForChildren that runs
            // concurrently can never miss it. It also becomes valid as a dependency at once.
            lock (lockObject) {
                children.Add(asyncTask);
            }

            var result = new AsyncResult<T>(asyncTask, subProgress, progressesForDependencies, this);

            asyncTask.Start();

            return result;
        }

        /// <summary>
        /// Cancels the main progress of a tree.
        /// </summary>
        private void CancelMainProgress() {
            //May not be a MonitorableProgress, which can be canceled, but just an IgnoringReportsProgress.
            MonitorableProgress monitorableProgress = mainProgress as MonitorableProgress;

            if (monitorableProgress != null) {
                // The check avoids cancelling again when several failures in the same tree arrive
                // one after another.
                if (!monitorableProgress.IsCanceled()) {
                    monitorableProgress.Cancel();
                }
            }
        }

        /// <summary>
        /// Create a sub progress display by the current tree.
        /// </summary>
        /// <param name="title">The title that should be shown in the progress indicator.</param>
        /// <returns>A progress sub display, or a <see cref="IgnoringReportsProgress"/> if a normal main progress could not be used.</returns>
        internal static Progress CreateSubProgress(string title) {
            return CreateSubProgress(title, true);
        }

        /// <summary>
        /// Create a sub progress display by the current tree.
        /// </summary>
        /// <param name="title">The title that should be shown in the progress indicator.</param>
        /// <param name="visible">If set to <c>true</c>, the task will be visible.</param>
        /// <returns>A progress sub display, or a <see cref="IgnoringReportsProgress"/> if a normal main progress could not be used.</returns>
        static Progress CreateSubProgress(string title, bool visible) {
            // The parent is whatever progress is current on the calling thread, not this tree's
            // own main progress.
            MonitorableProgress mainProgress = ProgressService.CurrentProgress as MonitorableProgress;

            if (mainProgress == null) {
                //We can not report progress if we are on a thread that doesn't have progress reporting...
                return new IgnoringReportsProgress();
            }

            return mainProgress.CreateChild(title, visible);
        }

        /// <summary>
        /// Performs an immediately started task.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>AsyncTree result.</returns>
        internal override AsyncResult<T> ExecuteInvisibleAsyncSubOperation<T>(Func<ProgressHandler, T> operation) {
            Progress subProgress = CreateSubProgress(string.Empty, false);
            return ExecuteAsyncSubOperation(subProgress, operation, false, new List<MonitorableProgress>());
        }
        /// <summary>
        /// Create sub progress based on progress of a different tree.
        /// </summary>
        /// <param name="progressToWrap">A progress.</param>
        /// <returns>A progress sub display, or a <see cref="IgnoringReportsProgress"/> if a normal main progress could not be used.</returns>
        static Progress CreateWrappedSubProgress(MonitorableProgress progressToWrap) {
            MonitorableProgress mainProgress = ProgressService.CurrentProgress as MonitorableProgress;

            if (mainProgress == null) {
                //We can not report progress if we are on a thread that doesn't have progress reporting...
                return new IgnoringReportsProgress();
            }

            return mainProgress.CreateWrappedChild(progressToWrap);
        }

        /// <summary>
        /// Waits for started children to be completed.
        /// </summary>
        internal void WaitForChildren() {
            List<Task> childrenCopy = new List<Task>();

            lock (lockObject) {
                childrenCopy.AddRange(children);
            }

            // Tasks added after the snapshot is taken are not waited for by this call. Failed
            // children surface as one AggregateException.
            Task.WaitAll(childrenCopy.ToArray());
        }

        /// <summary>
        /// Represents a async operation being performed in a tree, or a finished tree.
        /// </summary>
        internal class AsyncResult : IInternalAsyncResult
        {
            private readonly Task task;

            /// <summary>
            /// Initializes a new instance of the <see cref="AsyncResult"/> class.
            /// </summary>
            /// <param name="task">The task.</param>
            internal AsyncResult(Task task) {
                this.task = task;
            }
            
            Task IInternalAsyncResult.Task {
                get {
                    return task;
                }
            }

            public virtual List<MonitorableProgress> GetProgresses() {
                return new List<MonitorableProgress>();
            }
        }

        /// <summary>
        /// Represents a async operation being performed in a tree, or a finished tree.
        /// </summary>
        /// <typeparam name="T">Operation result.</typeparam>
        internal class AsyncResult<T> : AsyncResult
        {
            private readonly Task<T> task;
            private readonly Progress subProgress;
            private readonly List<MonitorableProgress> progressesForDependencies;
            private readonly ProgressHandler asyncTree;

            private bool hasContinuation;

            /// <summary>
            /// Initializes a new instance of the <see cref="AsyncResult&lt;T&gt;"/> class.
            /// </summary>
            /// <param name="task">The task.</param>
            /// <param name="subProgress">The sub progress display.</param>
            /// <param name="asyncTree">The parent progress handler.</param>
            internal AsyncResult(Task<T> task, Progress subProgress, List<MonitorableProgress> progressesForDependencies, ProgressHandler asyncTree)
                : base(task) {
                this.task = task;
                this.subProgress = subProgress;
                this.progressesForDependencies = progressesForDependencies;
                this.asyncTree = asyncTree;
            }

            /// <summary>
            /// Gets the result of the async task, by waiting for it to finish.
            /// </summary>
            public T Result {
                get {
                    // Reading this blocks until the task completes. A failure is rethrown wrapped
                    // in an AggregateException.
                    return task.Result;
                }
            }

            public override List<MonitorableProgress> GetProgresses() {
                MonitorableProgress localProgress = subProgress as MonitorableProgress;

                if (localProgress != null) {
                    // The result contains the dependency progresses plus this operation's own
                    // progress. If the sub progress cannot be monitored, for example an
                    // IgnoringReportsProgress, the list is empty and the dependency progresses are
                    // dropped too.
                    return new List<MonitorableProgress>(progressesForDependencies) { localProgress };
                }

                return new List<MonitorableProgress>();
            }

            /// <summary>
            /// Performs a continuation task by introducing asynchrony.
            /// </summary>
            /// <param name="continuation">The continuation.</param>
            /// <returns>Continuation AsyncTree Result.</returns>
            public AsyncResult<T2> ContinueWith<T2>(Func<T, T2> continuation) {
                // Each result can be continued only once. A second call throws
                // InvalidOperationException.
                if (hasContinuation) {
                    throw new InvalidOperationException("Not allowed to call ContinueWith twice on the same AsyncResult");
                }
                
                hasContinuation = true;

                // The continuation is registered on the same parent tree, with this result as its
                // only dependency. It reuses the same sub progress, so it shows as part of the
                // same entry, and it runs only after this result has succeeded.
                return asyncTree.ExecuteDeferredAsyncSubOperation(subProgress, (_) => continuation(Result), progressesForDependencies, this);
            }
        }

        private interface IInternalAsyncResult {
            Task Task {
                get;
            }
        }
    }

	
    /// <summary>
    /// Represents a loading view that is able to perform background import operations.
    /// </summary>
    internal abstract class BackgroundImportLoadingView : LoadingView
    {
        private readonly object lockObject = new object();
        private readonly PendingViewRequestsManager pendingViewRequestsManager;
        private CxxViewResult fullView;
        private Exception exception;
        private readonly MonitorableProgress progress;
        private readonly Action cancelDataLoading;
        private readonly string displayName;
        private readonly ApplicationThreadSettings applicationThreadSettings;
        private readonly bool showProgress;
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;
        private Action onExceptionCallback;
        private static readonly ILog log = LogManager.GetLogger(typeof(BackgroundImportLoadingView));

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundImportLoadingView"/> class.
        /// </summary>
        /// <param name="globalMethodRegistry">Registry that this object should subscribe
        /// to on a global level.</param>
        /// <param name="session">The session that this loading view should use.</param>
        /// <param name="displayName">Data set name.</param>
        /// <param name="applicationThreadSettings">Settings of application thread saved for
        /// access from a differnt thread.</param>
        /// <param name="showProgress">if set to <c>true</c>, progress indicator will be displayed.</param>
        protected BackgroundImportLoadingView(IPendingViewRequestsTrackerService trackerService,
                                              CxxSession session,
                                              GlobalMethodRegistry globalMethodRegistry,
                                              string displayName,
                                              ApplicationThreadSettings applicationThreadSettings, bool showProgress)
            : base(trackerService) {

            this.pendingViewRequestsManager = new PendingViewRequestsManager(globalMethodRegistry, session, trackerService, applicationThreadSettings, false);

            this.displayName = displayName;
            this.showProgress = showProgress;
            this.applicationThreadSettings = applicationThreadSettings;
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            this.progress = new MonitorableProgress(displayName, string.Empty);
            // Cancelling the loading cancels this view's own progress, which the background import
            // runs under.
            cancelDataLoading = () => progress.Cancel();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundImportLoadingView"/> class.
        /// </summary>
        /// <param name="session">The session that this loading view should use.</param>
        /// <param name="displayName">Data set name.</param>
        /// <param name="progress">Progress display.</param>
        /// <param name="cancelDataLoading">Cancel data loading.</param>
        /// <param name="showProgress">if set to <c>true</c>, progress indicator will be displayed.</param>
        protected BackgroundImportLoadingView(string displayName, MonitorableProgress progress, Action cancelDataLoading, bool showProgress,
                                              PendingViewRequestsManager pendingViewRequestsManager, IPendingViewRequestsTrackerService trackerService,
                                              CxxSession session)
            : base(trackerService){
            this.pendingViewRequestsManager = pendingViewRequestsManager;
            this.displayName = displayName;
            this.showProgress = showProgress;
            this.progress = progress;
            this.cancelDataLoading = cancelDataLoading;
            // A view made with this constructor has no application thread settings and no global
            // method registry. GlobalMethodRegistry returns null for it.
            applicationThreadSettings = null;
            this.session = session;
        }

        protected void StartLoading(Action<PendingViewRequestsManager> fullViewCreator, bool executeOnCallingThread = false, ProgressService progressServiceIfExecutingOnCallingThread = null) {
            if (executeOnCallingThread == false){
                // Failures of the import are turned into ImportException and reported through
                // OnDataLoadingException, so waiting row requests are told about them. The outer
                // catch only logs what escapes from that handling or from setting up the thread.
                Task.Run(() => {
                        try {
                            TaskExtensionMethods.SetCurrentProgressAndApplicationThreadSettings(progress, applicationThreadSettings, () => {
                                try {
                                    progress.Start(() => fullViewCreator(pendingViewRequestsManager));
                                } catch (ImportException ie) {
                                    OnDataLoadingException(ie);
                                } catch (Exception e) {
                                    OnDataLoadingException(new ImportException("Failed to read data", e));
                                }
                            });
                        } catch (Exception exception) {
                            log.Error(Localization.FormatInvariant("Import task failed for '{0}'", displayName), exception);
                        }
                    });
            }
            else{
                // On the calling thread, exceptions from the view creator are not caught here.
                // They propagate to the caller instead of going to OnDataLoadingException.
                progressServiceIfExecutingOnCallingThread.ExecuteWithProgressOrSubtask(displayName, Resources.LoadingView_LoadData_Description, () => {
                    progress.Start(() => fullViewCreator(pendingViewRequestsManager));
                });
            }
        } 
        
        protected Elteno.Dxp.Data.Cxx.CxxSession Session{
            get{
                return session;
            }
        }
        
        protected Elteno.Dxp.Data.Computations.GlobalMethodRegistry GlobalMethodRegistry{
            get{
                return globalMethodRegistry;
            }
        }
        
        /// <summary>Gets the suggested column name used when exposing file origin information.</summary>
        /// <value>The suggested origin column.</value>
        public override string SuggestedOriginColumnName {
            get { return displayName; }
        }

        /// <summary>The origin info should not be added as a column when loading in-memory.</summary>
        /// <param name="columnName">Unused.</param>
        /// <returns>False.</returns>
        public override bool TryGetAddRowsOriginColumn(out string columnName) {
            columnName = null;
            return false;
        }

        private Exception Exception {
            get {
                lock (lockObject) {
                    return exception;
                }
            }
            set {
                lock (lockObject) {
                    exception = value;
                }
            }
        }

        public override void SetDataLoadingExceptionCallback(Action onExceptionCallback) {
            lock (lockObject) {
                this.onExceptionCallback = onExceptionCallback;
            }
        }

        /// <summary>
        /// Callback used if data loading fails.
        /// </summary>
        /// <param name="exception">The exception that made the data loading fail.</param>
        internal void OnDataLoadingException(ImportException exception) {
            // The exception is stored before anything is notified. A callback or a pending request
            // that calls TryGetDataLoadingException will then already see it.
            Exception = exception;
            
            Action callback;
            lock (lockObject) {
                // The callback is read under the lock but called outside it, so the callback can
                // call back into this view without deadlocking on the lock.
                callback = onExceptionCallback;
            }

            // Pending row requests are failed before the registered callback runs.
            pendingViewRequestsManager.DataLoadingExceptionOccured(exception);
            
            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// Gets the cxx view as source data.
        /// 
        /// Only valid to call if the data load is sufficiently far in, and only if using the cXx loader. 
        /// </summary>
        /// <returns>A cxx view consuming all source rows.</returns>
        public sealed override CxxViewResult FullView {
            get {
                lock (lockObject) {
                    if (fullView == null) {
                        throw new InvalidOperationException("The full view has not been materialized.");
                    }
                    return fullView;
                }
            }
        }

        protected PendingViewRequestsManager PendingViewRequestsManager {
            get {
                return pendingViewRequestsManager;
            }
        }

        public sealed override bool TryGetDataLoadingException(out Exception exception) {
            exception = Exception;
            return exception != null;
        }

        internal sealed override bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild) {
            return false;
        }

        /// <summary>
        /// Performs the action for GetAtLeastFirstNRowsView in a sub tree.
        /// </summary>
        /// <param name="currentSubTree">The current sub tree.</param>
        public sealed override AsyncTree.AsyncResult<CxxViewResult> GetAtLeastFirstNRowsView(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options) {
            if (showProgress) {
                // With progress shown, the request runs under a wrapper around the view's own
                // loading progress, so the caller's progress follows the import.
                return currentSubTree.ExecuteAsyncSubOperationWithWrappedProgress(progress, new List<MonitorableProgress>(), (tree) => {
                        CxxViewResult result = pendingViewRequestsManager.Add(minimumRows, options).Result;

                        SetDataExecutionInfo(pendingViewRequestsManager.FinishedExecutionInfo, minimumRows);

                        // Only a request for all rows with no options is kept as the full view. A
                        // cloned view is stored, and any earlier one is disposed, so the returned
                        // result and the cached view can be disposed separately.
                        if (minimumRows == ulong.MaxValue && options == LoadingViewRequestOptions.None) {
                            lock (lockObject) {
                                if (fullView != null) {
                                    fullView.Dispose();
                                }
                                fullView = result.CloneUnderlyingView();
                            }
                        }

                        return result;
                    });
            } else {
                return currentSubTree.ExecuteInvisibleAsyncSubOperation((tree) => {
                        CxxViewResult result = pendingViewRequestsManager.Add(minimumRows, options).Result;

                        SetDataExecutionInfo(pendingViewRequestsManager.FinishedExecutionInfo, minimumRows);

                        if (minimumRows == ulong.MaxValue && options == LoadingViewRequestOptions.None) {
                            lock (lockObject) {
                                if (fullView != null) {
                                    fullView.Dispose();
                                }
                                fullView = result.CloneUnderlyingView();
                            }
                        }

                        return result;
                    });
            }
        }

        internal void CancelDataLoading() {
            cancelDataLoading();
        }

        protected sealed override void Dispose(bool disposing) {
            // The cached full view is released first. Loading is then cancelled before the request
            // manager is disposed, so the import stops before the manager it feeds goes away.
            lock (lockObject) {
                if (fullView != null) {
                    fullView.Dispose();
                }
                fullView = null;
            }
            CancelDataLoading();
            pendingViewRequestsManager.Dispose();
        }
    }
}
