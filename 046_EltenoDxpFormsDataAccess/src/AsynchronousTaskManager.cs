using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Elteno.Dxp.Forms.Design;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{

	/// <summary>
	/// Manages execution of a task that should run synchronously if it is
	/// quick, but asynchronously once it has exceeded a time limit.
	/// </summary>
	[DataAccessApi]
	[ToolboxItem(true)]
	[Description("Manages execution of a task that should run synchronously if it is quick, but asynchronously once it has exceeded a time limit.")]
	[DefaultEvent("TaskFinished")]
	[DefaultProperty("BusyIndicationDelayMS")]
	public sealed class AsynchronousTaskManager : Component
	{
		/// <summary>
		/// Non-null exactly while a task runs. IsRunning and the "already in progress" check in
		/// Start depend on this, and OnCompletion resets it to null.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Whether this instance should act in standalone mode, that is,
		/// without Elteno.
		/// </summary>
		public bool StandaloneMode { get; set; }

		/// <summary>
		/// Creates a new instance of the <see cref="AsynchronousTaskManager"/>
		/// class.
		/// </summary>
		public AsynchronousTaskManager()
		{
			BusyIndicationDelayMS = 500;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsynchronousTaskManager"/>
		/// class, and injects it into the specified container.
		/// </summary>
		public AsynchronousTaskManager(IContainer container)
			: this()
		{
			Robustness.ValidateArgumentNotNull("container", container);
			container.Add(this);
		}

		/// <summary>
		/// Fires when <see cref="AsynchronousTaskManager.BusyIndicationDelayMS"/>
		/// has elapsed, <see cref="AsynchronousTaskManager.Start(Action, Action, Action{Exception})"/>
		/// returns and the task continues in the background.
		/// </summary>
		[Description("Fires when BusyIndicationDelayMs has elapsed, Start returns and the task continues in the background.")]
		public event EventHandler TaskContinuesInBackground;

		/// <summary>
		/// Fires when the task finishes. (Synchronously or asynchronously.)
		/// </summary>
		[Description("Fires when the task finishes. (Synchronously or asynchronously.)")]
		public event EventHandler<AsynchronousTaskFinishedEventArgs> TaskFinished;

		/// <summary>
		/// Duration (in milliseconds) before the
		/// <see cref="AsynchronousTaskManager.Start(Action, Action, Action{Exception})"/> method returns,
		/// and the task continues in the background. Default is 500.
		/// </summary>
		[DefaultValue(500)]
		[Category("Behavior")]
		[Description("The delay before the Start method returns and the task continues in the background.")]
		public int BusyIndicationDelayMS { get; set; }

		/// <summary>
		/// Indicates whether the manager is currently executing any task.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public bool IsRunning
		{
			get { return cancellationTokenSource != null; }
		}

		private static class LoggerOwner
		{
			public static readonly ILog Logger = LogManager.GetLogger(typeof(AsynchronousTaskManager));
		}

		/// <summary>
		/// Executes the given background action. If the action finishes within
		/// <see cref="AsynchronousTaskManager.BusyIndicationDelayMS"/>; invokes the
		/// success action, or failure action in case of an exception, before
		/// returning.
		/// </summary>
		/// <param name="backgroundAction">The action to execute. Typically contains
		/// long-running code that shouldn't execute on the GUI thread.</param>
		/// <param name="successAction">The action to execute once the background
		/// action has finished successfully. Typically contains GUI interaction
		/// and must be executed on the GUI thread.</param>
		/// <param name="failureAction">The action to execute if the background
		/// action fails with an exception. Typically contains GUI interaction
		/// and must be executed on the GUI thread.</param>
		/// <returns>True if the background action finished before the call to <see cref="AsynchronousTaskManager.Start(Action, Action, Action{Exception})"/> finished, false otherwise.</returns>
		public bool Start(Action backgroundAction, Action successAction, Action<Exception> failureAction)
		{
			// The token is discarded, so this action cannot observe cancellation. Cancel still
			// makes Start's completion fire early.
			return Start(_ => backgroundAction(), successAction, failureAction);
		}

		/// <summary>
		/// Executes the given background action. If the action finishes within
		/// <see cref="AsynchronousTaskManager.BusyIndicationDelayMS"/>; invokes the
		/// success action, or failure action in case of an exception, before
		/// returning.
		/// </summary>
		/// <param name="backgroundAction">The action to execute. Typically contains
		/// long-running code that shouldn't execute on the GUI thread.</param>
		/// <param name="successAction">The action to execute once the background
		/// action has finished successfully. Typically contains GUI interaction
		/// and must be executed on the GUI thread.</param>
		/// <param name="failureAction">The action to execute if the background
		/// action fails with an exception. Typically contains GUI interaction
		/// and must be executed on the GUI thread.</param>
		/// <returns>True if the background action finished before the call to <see cref="AsynchronousTaskManager.Start(Action{CancellationToken}, Action, Action{Exception})"/> finished, false otherwise.</returns>
		public bool Start(Action<CancellationToken> backgroundAction, Action successAction, Action<Exception> failureAction)
		{
			Robustness.ValidateArgumentNotNull("backgroundAction", backgroundAction);
			Robustness.ValidateArgumentNotNull("successAction", successAction);
			Robustness.ValidateArgumentNotNull("failureAction", failureAction);
			ValidateOnApplicationThread();

			if (cancellationTokenSource != null)
			{
				throw new InvalidOperationException("Asynchronous task already in progress.");
			}

			cancellationTokenSource = new CancellationTokenSource();
			var token = cancellationTokenSource.Token;

			// The settings are read here, on the calling application thread. Inside the pool task
			// the current thread is not an application thread, so the background action is
			// impersonated with these captured settings.
			var threadSettings = StandaloneMode
				? null
				: ApplicationThread.ApplicationThreadOfCurrentThread?.ApplicationThreadSettings;

			var backgroundTask = Task.Factory.StartNew(() =>
			{
				if (threadSettings != null)
				{
					threadSettings.Impersonate(() => backgroundAction(token));
				}
				else
				{
					backgroundAction(token);
				}
			}, token);

			// This task completes, as canceled, once the token is signalled. WhenAny can then
			// finish on Cancel even if the background action never checks the token.
			var waitForCancel = Task.Factory.StartNew(() =>
			{
				token.WaitHandle.WaitOne();
				token.ThrowIfCancellationRequested();
			}, token);

			// WhenAny never faults. Its result is whichever inner task finished first, and
			// OnCompletion inspects that task's status.
			var task = Task.WhenAny(backgroundTask, waitForCancel);

			// This blocks the calling GUI thread for up to BusyIndicationDelayMS. If the task
			// finishes in time, the callbacks run synchronously and Start returns true.
			if (((IAsyncResult)task).AsyncWaitHandle.WaitOne(BusyIndicationDelayMS))
			{
				OnCompletion(task, token, successAction, failureAction);
				return true;
			}

			if (TaskContinuesInBackground != null)
			{
				TaskContinuesInBackground(this, EventArgs.Empty);
			}

			// The continuation runs on the caller's synchronization context, so the callbacks run
			// on the GUI thread. Start must be called where such a context exists.
			task.ContinueWith(t => OnCompletion(t, token, successAction, failureAction), TaskScheduler.FromCurrentSynchronizationContext());

			return false;
		}

		void OnCompletion(Task<Task> t, CancellationToken token, Action successAction, Action<Exception> failureAction)
		{
			// This is read before the Cancel call below, so the manager's own cleanup is not
			// mistaken for a cancellation requested by the caller.
			var canceled = token.IsCancellationRequested;

			// Cancelling releases the waitForCancel task if the background task won, so it does
			// not block a pool thread forever. The field is cleared before the callbacks run, so
			// they may call Start again.
			cancellationTokenSource.Cancel();
			cancellationTokenSource.Dispose();
			cancellationTokenSource = null;

			if (t.Result.Status == TaskStatus.RanToCompletion)
			{
				TaskFinished?.Invoke(this, new AsynchronousTaskFinishedEventArgs(true, null));
				successAction.Invoke();
				return;
			}

			// After a cancellation no exception is reported, even if the background action
			// faulted; the failure action then receives null. Only the first inner exception of
			// the AggregateException is passed on.
			var backgroundTaskException = t.Result.Exception != null && !canceled ? t.Result.Exception.InnerException : null;
			if (backgroundTaskException != null)
			{
				LoggerOwner.Logger.Error("Background task failed.", backgroundTaskException);
			}

			TaskFinished?.Invoke(this, new AsynchronousTaskFinishedEventArgs(false, backgroundTaskException));
			failureAction.Invoke(backgroundTaskException);
		}

		/// <summary>
		/// Signals the currently running task to cancel itself and return.
		/// Should be used with caution as the task will keep running in the
		/// background, unless it monitors the token for cancellation.
		/// Can succeed in cancelling a task that took longer than <see
		/// cref="BusyIndicationDelayMS"/>.
		/// No-op if a task is not currently running.
		/// </summary>
		public void Cancel()
		{
			ValidateOnApplicationThread();

			// This is a no-op when nothing is running. Exceptions from an already disposed source,
			// or thrown by token callbacks, are swallowed.
			var cancellationTokenSourceCopy = cancellationTokenSource;
			if (cancellationTokenSourceCopy != null)
			{
				try
				{
					cancellationTokenSourceCopy.Cancel();
				}
				catch (ObjectDisposedException)
				{
					//Can be ignored.
				}
				catch (AggregateException)
				{
					//Can be ignored.
				}
			}
		}

		void ValidateOnApplicationThread()
		{
			if (!StandaloneMode)
			{
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			}
		}
	}
}
