using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Threading;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// The <c>ProgressService</c> can be used to execute operations that may take some
    /// time to complete. The service will ensure that the operation is executed on the
    /// application thread and that progress is reported to the user. The operation will also
    /// be called with a <see cref="Progress"/> object, which can then be used to report the
    /// operation's progress and check if the user wants to cancel the operation.
    /// </summary>
    /// <remarks>
    /// <para>
    /// To get the complete series of progress reports from an operation, attach a
    /// <see cref="ProgressMonitor"/> to the <c>Progress</c> object.
    /// </para>
    /// </remarks>
    /// <example>
    /// The following example uses the <c>ProgressService</c> to show a progress hint
    /// to the user while executing an operation.
    /// <code language="C#">
    /// public class MyProgressPropertyPane : PropertyPane
    /// {
    ///     private ApplicationAction&lt;IAnalysisDocument> resetAction;
    /// 
    ///     public MyProgressPropertyPane(PackagePropertyState state, ApplicationAction&lt;IAnalysisDocument> resetAction)
    ///     {
    ///         this.resetAction = resetAction;
    ///     }
    ///
    ///     public void HandleResetButtonClick(object sender, EventArgs e)
    ///     {
    ///         Document document = state.Document;
    ///         ProgressService progressService = document.ApplicationData.Services.ProgressService;
    ///         
    ///         progressService.ExecuteWithProgress(
    ///             "Resetting all analysis settings",
    ///             "Please wait while all analysis settings are being resetted.",
    ///             delegate(Progress progress)
    ///             {
    ///                 resetAction.Execute(document);
    ///             });
    ///     }
    /// }
    /// </code>
    /// </example>
    [ApiVersion(ApiVersions.V20)]
    public abstract class ProgressService : DedicatedThreadService
    {
        /// <summary>
        /// Shared fallback returned when no progress is active on this thread; it ignores reports
        /// and cannot be canceled.
        /// </summary>
        private static readonly Progress defaultProgress = new IgnoringReportsProgress();

        /// <summary>
        /// Per-thread slot, so each worker thread sees only the asynchronous progress it started
        /// itself.
        /// </summary>
        [ThreadStatic]
        private static Progress currentProgress;

        /// <summary>
        /// Lists background operations in start order; guard every access with
        /// asynchronousProgressesLock because workers add and remove entries concurrently.
        /// </summary>
        private readonly IList<AsynchronousProgress> asynchronousProgresses = new List<AsynchronousProgress>();
        private readonly object asynchronousProgressesLock = new object();
        private bool inProgress;
        /// <summary>
        /// Milliseconds before the progress hint appears; 2000 means operations that finish within
        /// 2 seconds show no hint.
        /// </summary>
        private int progressDialogDelayMillis = 2000;
        private CommandHistory commandHistory;

        internal ProgressService()
        {
            this.inProgress = false;
        }

        internal abstract TimeSpan ActionModMaxExecutionTime { get; }

        internal event EventHandler AsynchronousProgressesChanged;

        /// <summary>
        /// Gets an object that reports progress. If progress is not available
        /// the object will not report anything and will not allow cancelation.
        /// </summary>
        /// <example>
        /// The following example uses <c>CurrentProgress</c> in the main task
        /// to be able to respond to user cancellations.
        /// <code language="C#">
        /// public void FirstSubTask(object sender, EventArgs e)
        /// {
        ///     IAnalysisDocument document = AnalysisApplication.Document;
        ///     ProgressService progressService = AnalysisApplication.Services.ProgressService;
        ///     progressService.ExecuteWithProgress(
        ///         "Performing lengthy task",
        ///         "Step 1 of 3",
        ///         delegate()
        ///         {
        ///             LengthyServiceCall.FirstMethod();
        ///             if (Progress.CurrentProgress.IsCanceled())
        ///             {
        ///                 return;
        ///             }
        ///             SecondSubTask();
        ///             Thread.Sleep(2000);
        ///         }
        ///     );
        /// }
        /// </code>
        /// </example>
        [ApiVersion(ApiVersions.V20)]
        public static Progress CurrentProgress
        {
            [ApiVersion(ApiVersions.V20)]
            get
            {
                // Never returns null: callers get the ignoring default when this thread has no
                // active progress.
                return currentProgress ?? defaultProgress;
            }

            [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Elteno.Dxp.Application.Thread.CheckAccess(System.String)")]
            internal set
            {
                // Storing the default as null keeps "no active progress" a single state, so null
                // checks on the field stay valid.
                currentProgress = value == defaultProgress ? null : value;
            }
        }

        internal int ProgressDialogDelayMillis => this.progressDialogDelayMillis;

        /// <summary>
        /// Shows the hint at once until disposed; dispose in reverse order of creation, since each
        /// scope restores only the value it saw.
        /// </summary>
        internal IDisposable WithoutProgressDelay()
        {
            int oldValue = this.progressDialogDelayMillis;
            this.progressDialogDelayMillis = 0;
            return new Disposable(() => this.progressDialogDelayMillis = oldValue);
        }

        /// <summary>
        /// int.MaxValue milliseconds is about 24.8 days, so in practice the hint never appears
        /// while this scope is open.
        /// </summary>
        internal IDisposable WithInfiniteProgressDelay()
        {
            int oldValue = this.progressDialogDelayMillis;
            this.progressDialogDelayMillis = int.MaxValue;
            return new Disposable(() => this.progressDialogDelayMillis = oldValue);
        }

        /// <summary>
        /// Gets a list of handles to the Progress objects for background tasks
        /// currently in progress.
        /// </summary>
        /// <returns>An IList of ProgressHandles</returns>
        public IList<ProgressHandle> BackgroundProgresses
        {
            [ApiVersion("7.0.0")]
            get
            {
                var handles = new List<ProgressHandle>();
                // Iterates a snapshot copy, so the lock is not held while the handles are built.
                foreach (AsynchronousProgress ap in this.CurrentAsynchronousProgress)
                {
                    handles.Add(new ProgressHandle(ap));
                }

                return handles;
            }
        }

        internal IList<AsynchronousProgress> CurrentAsynchronousProgress
        {
            get
            {
                lock (this.asynchronousProgressesLock)
                {
                    // Returns a copy so callers can enumerate it while workers add or remove
                    // entries.
                    return new List<AsynchronousProgress>(this.asynchronousProgresses);
                }
            }
        }

        internal bool InProgress
        {
            get
            {
                // Guarded by the instance monitor, the same lock ExecuteWithProgressCore uses for
                // its check-and-set of inProgress.
                lock (this)
                {
                    return this.inProgress;
                }
            }

            [Protected]
            set
            {
                lock (this)
                {
                    this.inProgress = value;
                }
            }
        }

        internal virtual bool IsPrompting => false;

        /// <summary>
        /// Executes the operation with an associated progress hint.
        /// </summary>
        /// <remarks>
        /// The provided operation will be executed on the application thread.
        /// <para>
        /// The progress hint will be visible to the user once the operation
        /// has taken 2 seconds to complete. If the operation takes less then
        /// 2 seconds it will complete without showing the hint to the user.
        /// </para>
        /// <para>
        /// If the operation is executed while in the context of a transaction,
        /// an exception will be thrown.
        /// </para>
        /// </remarks>
        /// <param name="title">The title to show to the user.</param>
        /// <param name="description"> The description to show to the user.</param>
        /// <param name="operation">The operation to execute.</param>
        /// <exception cref="ProgressCanceledException">Thrown if the user presses cancel on the progress hint.</exception>
        /// <exception cref="InvalidOperationException">Thrown if a transaction is in progress when this method is called,
        /// a nested progress overlay is started, or if the operation throws a ProgressCanceledException.</exception>
        [ApiVersion(ApiVersions.V20)]
        public void ExecuteWithProgress(string title, string description, [InstantHandle] ProgressOperation operation)
        {
            this.ExecuteWithProgressCore(title, description, operation, allowInTransaction: false);
        }

        internal void ExecuteWithProgress(string title, string description, [InstantHandle] ProgressOperation operation, bool allowProgressInsideTransaction)
        {
            this.ExecuteWithProgressCore(title, description, operation, allowProgressInsideTransaction);
        }

        internal void ExecuteWithProgressOrSubtask(string title, string description, [InstantHandle] ProgressOperation operation, bool allowInTransaction = false)
        {
            if (this.InProgress)
            {
                // A running operation already owns the hint, so the new work is added as a subtask
                // of it.
                CurrentProgress.ExecuteSubtask(title, description, operation);
                return;
            }

            this.ExecuteWithProgressCore(title, description, operation, allowInTransaction);
        }

        private void ExecuteWithProgressCore(string title, string description, [InstantHandle] ProgressOperation operation, bool allowInTransaction = false)
        {
            Robustness.ValidateArgumentNotNull(nameof(title), title);
            Robustness.ValidateArgumentNotNull(nameof(description), description);
            Robustness.ValidateArgumentNotNull(nameof(operation), operation);

            // Off the application thread the work runs inline as a background progress, bypassing
            // the transaction and nesting checks below.
            if (!this.IsOnApplicationThread)
            {
                ApplicationThreadSettings.ValidateAreAppliedToCurrentThread();
                this.ExecuteWithBackgroundProgress(title, description, operation);
                return;
            }

            this.ValidateExecuteWithProgressMayStart();

            // A command history that is not idle means a document transaction is open;
            // allowInTransaction lets internal callers opt out of this check.
            if (this.commandHistory != null && !this.commandHistory.IsIdle && !allowInTransaction)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to execute a ProgressOperation in the context of a document transaction.");
            }

            lock (this)
            {
                // Testing and setting the flag under one lock lets only one caller start an
                // operation; any concurrent or nested caller fails here.
                if (this.inProgress)
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to execute a nested ProgressOperation.");
                }

                this.inProgress = true;
            }

            try
            {
                Exception exception = this.Spawn(title, description, operation);
                if (exception != null)
                {
                    // Unwrap first so a cancellation wrapped in a TargetInvocationException is
                    // still recognised as CanceledException.
                    exception = ExceptionHelper.Unwrap(exception);
                    if (exception is CanceledException)
                    {
                        throw new ProgressCanceledException(exception.Message, exception);
                    }

                    // All other failures are rethrown wrapped, so callers see one exception type
                    // for operation errors.
                    throw ExceptionHelper.TargetInvocation(exception);
                }
            }
            finally
            {
                lock (this)
                {
                    // Cleared in finally so a failed or canceled operation does not block later
                    // calls with the nesting error.
                    this.inProgress = false;
                }

                this.CheckInvokeNextAttemptOnUiThread();
            }
        }

        internal void ExecuteWithBackgroundProgress(string title, string description, ProgressOperation operation)
        {
            Robustness.ValidateArgumentNotNull(nameof(title), title);
            Robustness.ValidateArgumentNotNull(nameof(description), description);
            Robustness.ValidateArgumentNotNull(nameof(operation), operation);

            this.ExecuteWithAsynchronousProgress(title, description, null, operation);
        }

        internal void ExecuteWithAsynchronousProgress(string title, string description, WorkItem workItem, [InstantHandle] ProgressOperation operation)
        {
            Robustness.ValidateArgumentNotNull(nameof(title), title);
            Robustness.ValidateArgumentNotNull(nameof(description), description);
            Robustness.ValidateArgumentNotNull(nameof(operation), operation);

            // Only one asynchronous progress is tracked per thread; a nested start would overwrite
            // currentProgress and break the removal in finally.
            if (currentProgress != null)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to execute a nested ProgressOperation on a worker thread.");
            }

            try
            {
                AsynchronousProgress newProgress = new AsynchronousProgress(title, description, workItem);
                lock (this.asynchronousProgressesLock)
                {
                    this.asynchronousProgresses.Add(newProgress);
                }

                this.OnAsynchronousProgressesChanged();

                // Set after registration, so the finally block removes exactly the entry added
                // here.
                currentProgress = newProgress;
                operation();
            }
            catch (Exception exception)
            {
                // Let ProgressCanceledException pass through
                if (exception is ProgressCanceledException)
                {
                    throw;
                }

                throw ExceptionHelper.TargetInvocation(exception);
            }
            finally
            {
                lock (this.asynchronousProgressesLock)
                {
                    // The cast holds because currentProgress was either set to newProgress or left
                    // null; removing null from the list is a no-op.
                    this.asynchronousProgresses.Remove((AsynchronousProgress)currentProgress);
                }

                this.OnAsynchronousProgressesChanged();

                // Reset so the thread's next operation passes the nesting check above.
                currentProgress = null;
            }
        }

        [Protected]
        internal abstract Exception Spawn(string title, string description, ProgressOperation operation);

        [Protected]
        internal virtual void CheckInvokeNextAttemptOnUiThread()
        {
        }

        [Protected]
        internal virtual void ValidateExecuteWithProgressMayStart()
        {
        }

        internal static IDisposable CreateCurrentProgressCancellationToken(out CancellationToken token)
        {
            var disposables = new Disposables();
            var cancellationTokenSource = new CancellationTokenSource();
            Progress progress = CurrentProgress;
            if (progress != null)
            {
                // Bridges user cancellation to the token; the callback registration is disposed
                // together with the source.
                progress.RegisterCancelCallback(() =>
                {
                    try
                    {
                        cancellationTokenSource.Cancel(throwOnFirstException: false);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }).DisposeUsing(disposables);
            }

            // Registered after the callback, so the disposables are released in that order.
            cancellationTokenSource.DisposeUsing(disposables);
            token = cancellationTokenSource.Token;
            return disposables;
        }

        [DoNotUseOutsideAssembly]
        internal void SetCommandHistory(CommandHistory commandHistory)
        {
            this.ValidateOnApplicationThread();
            this.commandHistory = commandHistory;
        }

        [DoNotUseOutsideAssembly]
        internal void ClearCommandHistory()
        {
            this.ValidateOnApplicationThread();
            this.commandHistory = null;
        }

        /// <summary>
        /// Forces the flag off without running the post-operation callback that
        /// ExecuteWithProgressCore invokes.
        /// </summary>
        internal void MarkAsNotInProgress()
        {
            lock (this)
            {
                this.inProgress = false;
            }
        }

        private void OnAsynchronousProgressesChanged()
        {
            this.AsynchronousProgressesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A ProgressHandle is provided by the
    /// <see cref="ProgressService.BackgroundProgresses">BackgroundProgresses</see>
    /// property in <see cref="ProgressService"/> to give information about background
    /// tasks.
    /// </summary>
    [ApiVersion("7.0.0")]
    public sealed class ProgressHandle
    {
        private readonly MonitorableProgress progress;

        [DoNotUseOutsideAssembly]
        internal ProgressHandle(MonitorableProgress progress)
        {
            this.progress = progress;
        }

        /// <summary>
        /// Gets the title of the tracked Progress object.
        /// </summary>
        public string Title
        {
            [ApiVersion("7.0.0")]
            get
            {
                return this.progress.Title;
            }
        }

        /// <summary>
        /// Gets a description of the Progress object, either provided manually
        /// or by handling the ProgressChanged event.
        /// </summary>
        public string Description
        {
            [ApiVersion("7.0.0")]
            get
            {
                return this.progress.Description;
            }
        }

        /// <summary>
        /// Check if the Progress object is canceled.
        /// </summary>
        /// <returns>true if the Progress object is canceled</returns>
        public bool IsCanceled
        {
            [ApiVersion("7.0.0")]
            get
            {
                return this.progress.IsCanceled();
            }
        }

        internal Subtask CurrentSubTask => this.progress.CurrentSubTask;

        /// <summary>
        /// Cancels the Progress object.
        /// </summary>
        [ApiVersion("7.0.0")]
        public void Cancel()
        {
            // Avoids a second Cancel call once the progress is already canceled.
            if (!this.progress.IsCanceled())
            {
                this.progress.Cancel();
            }
        }
    }
}
