/*
 * Runs application invocations on the Windows Forms UI thread captured at construction. It does so
 * in one of three ways: directly, through the captured SynchronizationContext, or through a locked
 * queue of attempts. Calls from other threads enqueue an InvocationAttempt, and
 * CheckInvokeNextAttemptOnUiThread posts one drain step. TryInvokeFirstAttemptInQueue runs one
 * attempt and posts itself again while the queue is not empty. The uiThreadInvokeIsPending flag,
 * guarded by lock(this), keeps at most one such post outstanding. The modalDialog flag, set by the
 * WinForms thread-modal events under modalOperationLock, lets callers wait until no modal loop
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using SR = Elteno.Dxp.Forms.Application.FormsApplicationThread;

namespace Elteno.Dxp.Forms.Application
{
	internal sealed class FormsApplicationThread : ApplicationThread
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SR));

		private readonly Thread uiThread;
		private readonly Queue<InvocationAttempt> invocationQueue = new Queue<InvocationAttempt>();
		private FormsProgressService formsProgressService;
		private readonly SynchronizationContext synchronizationContext;
		private bool modalDialog;
		private bool uiThreadInvokeIsPending;

		/// <summary>
		/// Must be constructed on the UI thread, because it captures SynchronizationContext.Current
		/// and the current thread. On a thread without a context, Current is null, and every later
		/// Send or Post would fail.
		/// </summary>
		public FormsApplicationThread() : base(ApplicationThreadSettings.CreateFromCurrentThread())
		{
			synchronizationContext = SynchronizationContext.Current;
			this.uiThread = Thread.CurrentThread;
			System.Windows.Forms.Application.EnterThreadModal += ApplicationEnterModal;
			System.Windows.Forms.Application.LeaveThreadModal += ApplicationLeaveModal;
		}

		internal Thread UiThread
		{
			get { return uiThread; }
		}

		internal bool IsCurrentThreadUIThread
		{
			get { return ReferenceEquals(Thread.CurrentThread, uiThread); }
		}

		public FormsProgressService CreateProgressService(ViewRegistry viewRegistry, PreferenceManager preferenceManager, IServiceProvider serviceProvider)
		{
			ValidateOnApplicationThread();

			// Only one progress service may exist per instance, and a second call throws.
			if (formsProgressService != null)
			{
				throw ExceptionHelper.InvalidOperation("Progress service already created");
			}
			FormsProgressService result = new FormsProgressService(this, viewRegistry, preferenceManager, serviceProvider);
			this.formsProgressService = result;
			return result;
		}

		/// <summary>
		/// A call on the UI thread runs directly, with its exception wrapped. A call from the
		/// progress operation thread hands the application-thread permission over to the UI thread.
		/// Any other thread queues the call and blocks until it has run.
		/// </summary>
		public override void Invoke(ApplicationInvocation method)
		{
			Thread thread = Thread.CurrentThread;
			if (ReferenceEquals(thread, uiThread))
			{
				try
				{
					method.Invoke();
				}
				catch (Exception e)
				{
					throw ExceptionHelper.TargetInvocation(e);
				}
			}
			else if (formsProgressService != null && ReferenceEquals(thread, formsProgressService.ProgressOperationThread))
			{
				InvokeOnUIThreadAndTransferTransactionStartPermission(method);
			}
			else
			{
				PerformInvocation(method, true);
			}
		}

		public override void InvokeAsynchronously(ApplicationInvocation method)
		{
			PerformInvocation(method, false);
		}

		internal override void ExecutePromptingOperation(String title, String description, PromptingApplicationInvocation promptingApplicationInvocation)
		{
			ValidateOnApplicationThread();

			formsProgressService.ExecuteWithProgressOrSubtask(title, description, delegate
			{
				foreach (PromptRequest request in promptingApplicationInvocation.Invoke())
				{
					Object model = request.PromptModel;
					PromptResult result = formsProgressService.Prompt(model, model.GetType());
					request.PromptResult = result;
					// A Cancel result stops the remaining prompts by throwing out of the delegate.
					if (result is PromptResult.Cancel)
					{
						throw new PromptCanceledException();
					}
				}
			});
		}

		internal override void InvokeButWaitIfModalOperationIsRunning(ApplicationInvocation invocation)
		{
			ValidateNotOnApplicationThread();

			// If UI thread or thread of any application thread just execute the invocation, since no need to wait, and if it does not complete then dead lock will occur
			if (IsCurrentThreadUIThread ||
				ApplicationThread.ApplicationThreadOfCurrentThread != null && ApplicationThread.ApplicationThreadOfCurrentThread.IsCurrentThreadApplicationThread)
			{
				try
				{
					invocation.Invoke();
				}
				catch (Exception e)
				{
					throw ExceptionHelper.TargetInvocation(e);
				}
			}
			else
			{
				// The wait below only narrows the window, because a modal loop can start between
				// the wait and the queued run. For example, the wait ends and a dialog opens
				// before the attempt executes. The attempt then sees the modal state, sets
				// successfulInvocation to false, skips the call, and the loop waits again.
				bool successfulInvocation;
				do
				{
					lock (modalOperationLock)
					{
						while (modalDialog || IsModal())
						{
							// Monitor.Wait releases the lock while blocked and wakes on PulseAll
							// from ApplicationLeaveModal.
							Monitor.Wait(modalOperationLock);
						}
					}

					successfulInvocation = false;

					ApplicationInvocation attempt = new ApplicationInvocation(() =>
					{
						lock (modalOperationLock)
						{
							successfulInvocation = !modalDialog && !IsModal();
						}

						if (successfulInvocation)
						{
							invocation.Invoke();
						}
					});

					Invoke(attempt);
				} while (!successfulInvocation);

			}

		}

		internal override void InvokeOnUIThreadAndTransferTransactionStartPermission(ApplicationInvocation method)
		{
			ValidateOnApplicationThread();

			if (!IsCurrentThreadUIThread)
			{
				using (Timing.BeginBlock("FormApplicationThread.InvokeOnUIThreadAndTransferTransactionStartPermission"))
				{
					try
					{
						var documentView = DocumentView.UnsafeCurrent; // dirty unsafe access allowed, this code is executed by the application thread
						// Send blocks until the delegate finishes, so this thread must release the
						// application thread first, or the UI side could not acquire it. The
						// finally below reacquires it whether the call succeeds or throws. The
						// document view is read before the release and restored on the UI side.
						ReleaseApplicationThread();
						synchronizationContext.Send(delegate
						{
							try
							{
								AcquireApplicationThread();

								using (DocumentView.BeginUse(documentView))
								{
									method.Invoke();
								}
							}
							finally
							{
								ReleaseApplicationThread();
							}

						}, null);
					}
					finally
					{
						AcquireApplicationThread();
					}
				}
			}
			else
			{
				method.Invoke();
			}
		}

		internal override void STAInvoke(ApplicationInvocation method)
		{
			if (!IsCurrentThreadUIThread)
			{
				var documentView = DocumentView.UnsafeCurrent; // dirty unsafe access allowed, this code is executed by the application thread
				synchronizationContext.Send(delegate
				{
					using (DocumentView.BeginUse(documentView))
					{
						method.Invoke();
					}
				}, null);
			}
			else
			{
				method.Invoke();
			}
		}

		private void ApplicationEnterModal(Object sender, EventArgs e)
		{
			log.Debug("Entering modal operation.");
			lock (modalOperationLock)
			{
				modalDialog = true;
			}
		}

		private void ApplicationLeaveModal(Object sender, EventArgs e)
		{
			log.Debug("Leaving modal operation.");
			lock (modalOperationLock)
			{
				modalDialog = false;
				// PulseAll wakes every thread waiting in InvokeButWaitIfModalOperationIsRunning,
				// so each one rechecks the modal state.
				Monitor.PulseAll(modalOperationLock);
			}
		}

		internal void CheckInvokeNextAttemptOnUiThread()
		{
			lock (this)
			{
				// No new post is made while one is pending, because that chain posts itself again.
				// None is made during progress or prompting either, so a later call is needed to
				// resume the queue.
				if (uiThreadInvokeIsPending || formsProgressService?.IsPromptingOrInProgress() == true)
				{
					return;
				}

				if (invocationQueue.Count > 0)
				{
					uiThreadInvokeIsPending = true;
					synchronizationContext.Post(delegate
					{
						TryInvokeFirstAttemptInQueue();
					}, null);
				}
			}
		}

		internal void DrainInvocationQueue()
		{
			ValidateOnApplicationThread();

			// Each attempt is dequeued under the lock but executed outside it. Attempts enqueued
			// during execution are therefore drained in the same loop, in FIFO order.
			while (true)
			{
				InvocationAttempt attempt = null;
				lock (this)
				{
					if (invocationQueue.Count > 0)
					{
						attempt = invocationQueue.Dequeue();
					}
				}
				if (attempt == null)
					break;
				attempt.Execute();
			}
		}

		internal void OnLastMainFormClosed()
		{
			lock (this)
			{
				// Aborts every queued attempt and empties the queue, so no pending post can run
				// them later.
				foreach (InvocationAttempt attempt in invocationQueue)
				{
					attempt.Abort();
				}
				invocationQueue.Clear();
			}
		}

		internal void PerformInvocation(ApplicationInvocation applicationInvocation, Boolean shallBeSynchronous)
		{
			// The second argument is true for asynchronous calls.
			InvocationAttempt attempt = new InvocationAttempt(applicationInvocation, !shallBeSynchronous);

			lock (this)
			{
				invocationQueue.Enqueue(attempt);
				// Monitor locks are reentrant, so calling this while already holding lock(this) is
				// allowed.
				CheckInvokeNextAttemptOnUiThread();
			}

			if (shallBeSynchronous)
			{
				// Synchronous callers block after leaving the lock, so the UI thread can take it
				// to dequeue the attempt.
				attempt.WaitUntilPerformed();
			}
		}

		private void TryInvokeFirstAttemptInQueue()
		{
			InvocationAttempt attempt;
			lock (this)
			{
				if (formsProgressService?.IsPromptingOrInProgress() == true)
				{
					// Clearing the flag lets a later CheckInvokeNextAttemptOnUiThread start the
					// chain again.
					uiThreadInvokeIsPending = false;
					return;
				}

				if (invocationQueue.Count == 0)
				{
					uiThreadInvokeIsPending = false;
					return;
				}
				attempt = invocationQueue.Dequeue();
			}
			ApplicationThreadSettings.ImpersonateWithNoCheck(delegate
			{
				using (Timing.BeginBlock("InvocationAttempt.Execute"))
				{
					attempt.Execute();
				}
			});
			// Returning here skips both error handling and reposting, and leaves
			// uiThreadInvokeIsPending set.
			if (!MainForm.IsRunning)
			{
				// Prevent operations after the application loop have exited.
				return;
			}

			Exception exception = attempt.Exception;
			if (exception != null)
			{
				// Internal builds show the exception in a dialog, owned by the main form of the
				// attempt's document view when one exists. Otherwise the exception is rethrown
				// only when the DontHideCrashesInUiCode toggle is on.
				if (FeatureToggles.IsInternalBuild)
				{
					ErrorDialog dialog = new ErrorDialog(exception);
					var documentView = attempt.DocumentView;
					if (documentView != null)
					{
						using (DocumentView.BeginUse(documentView))
						{
							var mainForm = MainForm.Current;
							ErrorUtilities.SwallowErrorCreatingWindowHandle(delegate
							{
								dialog.Show(mainForm);
							});
						}
					}
					else
					{
						ErrorUtilities.SwallowErrorCreatingWindowHandle(delegate
						{
							dialog.Show();
						});
					}
				}
				else
				{
					if (FeatureToggles.DontHideCrashesInUiCode)
					{
						throw exception;
					}
				}
			}

			lock (this)
			{
				// Posting one attempt at a time, rather than looping, lets the UI thread process
				// other messages between attempts.
				if (invocationQueue.Count > 0)
				{
					synchronizationContext.Post(delegate
					{
						TryInvokeFirstAttemptInQueue();
					}, null);
				}
				else
				{
					uiThreadInvokeIsPending = false;
				}
			}
		}
	}
}
