/*
 * Shows a progress dialog on the UI thread while a progress operation runs on a separate
 * background STA thread, and routes prompts raised by that operation back to the UI thread as
 * modal dialogs. Spawn builds the dialog, and on the first Idle event raised on the UI thread
 * hands a job to the single-slot worker, which reports completion back through the dialog's
 * Invoke. Ownership of the application thread passes in a fixed order: the UI thread releases it
 * before the job starts, the worker acquires and releases it around the operation, and the
 * completion handler acquires it again. The isPrompting flag and the current dialog are read and
 * written from both threads.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// Windows Forms progress and prompt service; one instance owns a browser control reused by
	/// every dialog it creates, and a worker thread created on the first Spawn.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FormsProgressService : ProgressService, IPromptUserService, IDisposableService
	{
		internal override bool IsPrompting
		{
			get
			{
				return this.isPrompting;
			}
		}

		/// <summary>
		/// Null until the first Spawn creates the worker, and again after Dispose.
		/// </summary>
		internal Thread ProgressOperationThread
		{
			get
			{
				FormsProgressService.ProgressThread thread = this.progressThread;
				Thread result;
				if (thread == null)
				{
					result = null;
				}
				else
				{
					Thread operationThread = thread.OperationThread;
					result = operationThread;
				}
				return result;
			}
		}

		/// <summary>
		/// The browser control is created once here, with its handle forced by CreateControl, and
		/// passed into every MonitorableProgressDialog that Spawn builds; Dispose releases it.
		/// </summary>
		public FormsProgressService(FormsApplicationThread formsApplicationThread, ViewRegistry viewRegistry, PreferenceManager preferenceManager, IServiceProvider serviceProvider)
		{
			this.applicationThread = formsApplicationThread;
			this.viewRegistry = viewRegistry;
			this.preferenceManager = preferenceManager;
			this.browserControl = new MonitorableProgressDialog.BrowserControl(new MonitorableProgressWebView(serviceProvider))
			{
				Dock = DockStyle.Fill
			};
			this.browserControl.CreateControl();
		}

		/// <summary>
		/// True when the view registry has a Form view for the model type; the generic path of
		/// Prompt throws when no view is created.
		/// </summary>
		public bool CanPrompt(Type modelType)
		{
			return this.viewRegistry.LookupViewType(typeof(Form), modelType) != null;
		}

		/// <summary>
		/// Message-box models get a native MessageBox; every other model is shown through the Form
		/// its registered view creates. Both run through PerformPrompt, so the dialog appears on
		/// the UI thread even when the operation thread asks for it.
		/// </summary>
		public PromptResult Prompt(object promptModel, Type modelType)
		{
			MainForm mainForm = MainForm.Current;
			MessageBoxPromptModel messageBox = promptModel as MessageBoxPromptModel;
			if (messageBox != null)
			{
				return this.PerformPrompt(delegate
				{
					// The progress dialog is hidden while the message box is up, then shown and
					// refocused, so only the message box is visible during the prompt.
					if (this.progressDialog != null)
					{
						this.progressDialog.Visible = false;
					}
					DialogResult dialogResult;
					// Error boxes set the taskbar to full red error status; other icons use the
					// ordinary prompt status. Either status lives only for this using block.
					using (messageBox.Icon != MessageBoxPromptModel.MessageBoxIcon.Error ? mainForm.TaskBarList.CreatePromptStatus() : new TaskBarList.TaskBarStatus(mainForm.TaskBarList, TaskBarList.TaskBarStatusEnum.FullRedError))
					{
						dialogResult = MessageBox.Show(this.GetFormThatContainsFocus(), messageBox.Text, messageBox.Caption, (MessageBoxButtons)messageBox.Buttons, (MessageBoxIcon)messageBox.Icon, (MessageBoxDefaultButton)messageBox.DefaultButton, MessageBoxUtilities.GetMessageBoxOptions(mainForm));
						messageBox.Result = (MessageBoxPromptModel.DialogResult)dialogResult;
					}
					if (this.progressDialog != null)
					{
						this.progressDialog.Visible = true;
						this.progressDialog.Focus();
					}
					// None maps to PromptResult.Ok in PerformPrompt, so a forced None counts as
					// accepted whatever button was pressed.
					if (messageBox.ForcePromptResultNone)
					{
						return DialogResult.None;
					}
					return dialogResult;
				});
			}
			return this.PerformPrompt(delegate
			{
				using (Form form = this.viewRegistry.CreatePromptView(promptModel, modelType))
				{
					if (form == null)
					{
						throw new InvalidOperationException("No Form or PromptControl view registered for " + modelType.FullName);
					}
					// A view that already reports Cancel before being shown is never displayed,
					// and that Cancel is returned as is.
					DialogResult dialogResult = form.DialogResult;
					if (dialogResult != DialogResult.Cancel)
					{
						// Error dialogs get no taskbar prompt status; a null resource in a using
						// statement is allowed and simply not disposed.
						using (form is ErrorDialogBase ? null : mainForm.TaskBarList.CreatePromptStatus())
						{
							if (this.progressDialog != null)
							{
								// With a progress dialog present, it owns the prompt and is kept
								// hidden while the prompt is open, then refocused.
								this.progressDialog.KeepHidden(true);
								dialogResult = form.ShowDialog(this.progressDialog);
								this.progressDialog.KeepHidden(false);
								this.progressDialog.Focus();
							}
							else
							{
								// Without a progress dialog the main form owns the prompt, which
								// is shown inside the scope returned by the cross-thread-check
								// toggle.
								using (FeatureToggles.CheckForIllegalCrossThreadCalls.SetCheckForIllegalCrossThreadCalls())
								{
									dialogResult = form.ShowDialog(mainForm);
								}
							}
						}
					}
					return dialogResult;
				}
			});
		}

		public bool IsPromptSupported()
		{
			return true;
		}

		/// <summary>
		/// Runs a custom prompt script on the UI thread, like a prompt, so the script may show
		/// dialogs while the operation waits.
		/// </summary>
		public void ExecuteCustomScript(Action action)
		{
			this.PerformPrompt(delegate
			{
				action();
				return DialogResult.OK;
			});
		}

		/// <summary>
		/// With a user interface the user can cancel an action mod, so its run time has no limit.
		/// </summary>
		internal override TimeSpan ActionModMaxExecutionTime
		{
			get { return Timeout.InfiniteTimeSpan; }
		}

		internal override void CheckInvokeNextAttemptOnUiThread()
		{
			this.applicationThread.CheckInvokeNextAttemptOnUiThread();
		}

		/// <summary>
		/// True while a prompt is open or while the base service reports a running operation.
		/// </summary>
		internal bool IsPromptingOrInProgress()
		{
			return this.isPrompting || base.InProgress;
		}

		/// <summary>
		/// Runs one progress operation and returns the exception it threw, or null. It is expected
		/// on the UI thread (see ValidateExecuteWithProgressMayStart) and returns only after
		/// ShowDelayed has returned.
		/// </summary>
		internal override Exception Spawn(string title, string description, ProgressOperation operation)
		{
			MonitorableProgress progress = new MonitorableProgress(title, description);
			if (this.progressThread == null)
			{
				this.progressThread = new FormsProgressService.ProgressThread(this.applicationThread);
			}
			IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
			bool hasFocus = false;
			// A dialog left from an earlier run is closed first; its Closed handler sets
			// progressDialog to null, and the field is volatile so this loop, polling every 100
			// ms, sees that write.
			if (this.progressDialog != null)
			{
				this.progressDialog.Close();
				while (this.progressDialog != null)
				{
					Thread.Yield();
					Thread.Sleep(100);
				}
			}
			MonitorableProgressDialog monitorableProgressDialog = new MonitorableProgressDialog(progress, this.preferenceManager, this.browserControl);
			this.progressDialog = monitorableProgressDialog;
			// hasFocus records whether the dialog was the foreground window when closing; a dialog
			// at opacity 0.5 or below also counts as focused.
			monitorableProgressDialog.Closing += delegate(object __, CancelEventArgs ___)
			{
				hasFocus = (monitorableProgressDialog.Handle == NativeMethods.GetForegroundWindow());
				if (monitorableProgressDialog.Opacity <= 0.5)
				{
					hasFocus = true;
				}
			};
			monitorableProgressDialog.Closed += delegate(object __, EventArgs ___)
			{
				monitorableProgressDialog.Dispose();
				this.progressDialog = null;
			};
			// Painting of every main form stays off for the run and is turned on again by
			// ProgressThreadComplete.
			MainForm mainForm = MainForm.IsRunning ? MainForm.Current : null;
			MainForm.ForEach(delegate(MainForm form)
			{
				form.DisablePaint();
			});
			DocumentView documentView = DocumentView.Current;
			using (DocumentView.BeginUse(documentView))
			{
				IDisposable documentViewUseHandle = null;
				EventHandler idleHandler = null;
				// The job is not started here but from the first Idle event raised on the UI
				// thread, which can only come while ShowDelayed pumps messages; the handler
				// unsubscribes itself so the job starts once.
				idleHandler = delegate(object sender, EventArgs eventArgs)
				{
					// Mono raises Application.Idle for every thread's message loop: only this
					// thread's (the dialog's) starts the job.
					if (!this.applicationThread.IsCurrentThreadUIThread)
					{
						return;
					}
					System.Windows.Forms.Application.Idle -= idleHandler;
					documentViewUseHandle = DocumentView.BeginUse(documentView);
					// The UI thread gives up the application thread before the job is queued,
					// because the worker acquires it before running the operation.
					this.applicationThread.ReleaseApplicationThread();
					// The completion callback gets true when the operation threw, and runs
					// ProgressThreadComplete on the dialog's thread, marshalling through Invoke
					// when called from the worker.
					this.progressThread.DoOperation(new FormsProgressService.ProgressJob(delegate
					{
						((Progress)progress).Start(new Action(delegate()
						{
							operation();
						}));
					}, progress, delegate(bool progressCanceled)
					{
						if (monitorableProgressDialog.InvokeRequired)
						{
							monitorableProgressDialog.Invoke(new Action(delegate()
							{
								ProgressThreadComplete(monitorableProgressDialog, progressCanceled);
							}));
							return;
						}
						ProgressThreadComplete(monitorableProgressDialog, progressCanceled);
					}));
				};
				System.Windows.Forms.Application.Idle += idleHandler;
				try
				{
					monitorableProgressDialog.ShowDelayed(mainForm);
				}
				finally
				{
					// The document-view use taken in the idle handler is released once ShowDelayed
					// returns, also when it throws.
					if (documentViewUseHandle != null)
					{
						documentViewUseHandle.Dispose();
						documentViewUseHandle = null;
					}
				}
			}
			// Focus goes back to the window that was foreground before Spawn; otherwise the main
			// form's task bar gets its progress-done notice.
			if (hasFocus)
			{
				NativeMethods.SetForegroundWindow(foregroundWindow);
			}
			else if (mainForm != null)
			{
				mainForm.TaskBarList.ProgressDoneFlashIfNotForegroundWindow();
			}
			// The worker's captured exception is handed to the caller and cleared, so a later run
			// starts with none.
			return this.progressThread.GetAndClearOperationException();
		}

		internal override void ValidateExecuteWithProgressMayStart()
		{
			if (Thread.CurrentThread != this.applicationThread.UiThread)
			{
				throw new InvalidOperationException("Attempt to execute a progress operation on an incorrect thread. Use ApplicationThread.Invoke() to execute progress operations from the calling thread.");
			}
		}

		/// <summary>
		/// Runs on the dialog's thread after every job. It first takes back the application thread;
		/// a job that threw (progressCanceled is true for any exception) hides, finishes and closes
		/// the dialog, while a successful one only marks it finished and leaves it open. Then the
		/// service leaves the in-progress state and painting resumes.
		/// </summary>
		private void ProgressThreadComplete(MonitorableProgressDialog dialog, bool progressCanceled)
		{
			this.applicationThread.AcquireApplicationThread();
			if (progressCanceled)
			{
				dialog.Hide();
				dialog.OperationFinished();
				dialog.Close();
			}
			else
			{
				dialog.OperationFinished();
			}
			this.MarkAsNotInProgress();
			MainForm.ForEach(delegate(MainForm form)
			{
				form.EnablePaint();
			});
		}

		/// <summary>
		/// Prefers the progress dialog; otherwise the first open form on the calling thread that
		/// contains focus, or null when none does.
		/// </summary>
		private Form GetFormThatContainsFocus()
		{
			return this.progressDialog ?? System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault((Form f) => !f.InvokeRequired && f.ContainsFocus);
		}

		/// <summary>
		/// Sets isPrompting for the prompt's duration and restores its earlier value afterwards, so
		/// nested prompts leave it true until the outermost ends. Calls from another thread are run
		/// on the UI thread with their transaction info transferred.
		/// </summary>
		private PromptResult PerformPrompt([InstantHandle] Func<DialogResult> promptMethod)
		{
			bool wasPrompting;
			lock (this)
			{
				wasPrompting = this.isPrompting;
				this.isPrompting = true;
			}
			DialogResult dialogResult = DialogResult.None;
			ApplicationInvocation applicationInvocation = new ApplicationInvocation(delegate
			{
				dialogResult = promptMethod();
			});
			bool calledFromOtherThread = !this.applicationThread.IsCurrentThreadUIThread;
			try
			{
				if (calledFromOtherThread)
				{
					ThreadTransactionInfo.InvokeAndTransferCurrentInfo(this.applicationThread, applicationInvocation);
				}
				else
				{
					applicationInvocation.Invoke();
				}
			}
			finally
			{
				lock (this)
				{
					this.isPrompting = wasPrompting;
				}
				// CheckInvokeNextAttemptOnUiThread runs only for prompts made on the UI thread
				// itself.
				if (!calledFromOtherThread)
				{
					this.CheckInvokeNextAttemptOnUiThread();
				}
			}
			// None (0) and OK (1) pass the first test and Yes is accepted separately; Cancel,
			// Abort, Retry, Ignore and No all give Cancel. For example a No answer (7) returns
			// PromptResult.Cancel.
			DialogResult result = dialogResult;
			if (result <= DialogResult.OK || result == DialogResult.Yes)
			{
				return PromptResult.Ok;
			}
			return PromptResult.Cancel;
		}

		/// <summary>
		/// Stops the worker loop by flagging it disposed and releases the shared browser control;
		/// both fields are nulled so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (this.progressThread != null)
			{
				this.progressThread.Dispose();
				this.progressThread = null;
			}
			if (this.browserControl != null)
			{
				this.browserControl.Dispose();
				this.browserControl = null;
			}
		}

		private readonly FormsApplicationThread applicationThread;

		private readonly PreferenceManager preferenceManager;

		private readonly ViewRegistry viewRegistry;

		private bool isPrompting;

		/// <summary>
		/// Volatile because Spawn polls it while the Closed handler clears it.
		/// </summary>
		private volatile MonitorableProgressDialog progressDialog;

		private FormsProgressService.ProgressThread progressThread;

		private MonitorableProgressDialog.BrowserControl browserControl;

		/// <summary>
		/// Bundles what the worker needs for one run; Operation and OperationFinished are both
		/// called on the worker thread.
		/// </summary>
		private class ProgressJob
		{
			public MonitorableProgress MonitorableProgress { get; }

			public ProgressOperation Operation { get; }

			public Action<bool> OperationFinished { get; }

			public ProgressJob(ProgressOperation operation, MonitorableProgress monitorableProgress, Action<bool> operationFinished)
			{
				this.OperationFinished = operationFinished;
				this.Operation = operation;
				this.MonitorableProgress = monitorableProgress;
			}
		}

		/// <summary>
		/// Background STA worker with a one-job slot guarded by a Monitor on this object:
		/// DoOperation fills the slot and pulses, and the loop empties it, runs it and waits again.
		/// </summary>
		private class ProgressThread : IDisposable
		{
			internal Thread OperationThread
			{
				get
				{
					return this.operationThread;
				}
			}

			public ProgressThread(FormsApplicationThread applicationThread)
			{
				this.applicationThread = applicationThread;
				this.operationThread = new Thread(new ThreadStart(this.StartOperationLoop))
				{
					IsBackground = true
				};
				// The apartment must be set before Start, since it cannot be changed once the
				// thread runs; Windows Forms controls and COM components need STA.
				this.operationThread.SetApartmentState(ApartmentState.STA);
				this.operationThread.Name = "ProgressOperationThread";
				this.operationThread.Start();
			}

			internal void DoOperation(FormsProgressService.ProgressJob job)
			{
				lock (this)
				{
					// Only one job may be pending; a second job before the worker has taken the
					// first, or any job after Dispose, throws.
					if (this.progressJob != null || this.disposed)
					{
						throw new InvalidOperationException("Attempt to enqueue a progress job when the queue is not empty.");
					}
					// Clears an exception left from an earlier job.
					this.operationException = null;
					this.progressJob = job;
					Monitor.Pulse(this);
				}
			}

			internal Exception GetAndClearOperationException()
			{
				Exception result;
				lock (this)
				{
					Exception exception = this.operationException;
					this.operationException = null;
					result = exception;
				}
				return result;
			}

			private void StartOperationLoop()
			{
				using (new ControlCreationWatchDog())
				{
					this.DoOperationLoop();
				}
			}

			private void DoOperationLoop()
			{
				this.applicationThread.ApplicationThreadSettings.Impersonate(delegate
				{
					while (true)
					{
						bool operationFailed = false;
						FormsProgressService.ProgressJob job;
						// Waits for a job; the disposed check sits inside the wait loop, so a job
						// already pending still runs after Dispose and the loop ends only once the
						// slot is empty.
						lock (this)
						{
							while (this.progressJob == null)
							{
								if (this.disposed)
								{
									return;
								}
								Monitor.Wait(this);
							}
							job = this.progressJob;
							this.progressJob = null;
						}
						try
						{
							ProgressOperation operation = job.Operation;
							// The job's progress is published as CurrentProgress only while the
							// operation runs and is cleared in finally.
							ProgressService.CurrentProgress = job.MonitorableProgress;
							this.applicationThread.AcquireApplicationThread();
							operation();
						}
						catch (Exception exception)
						{
							operationFailed = true;
							lock (this)
							{
								this.operationException = exception;
							}
						}
						finally
						{
							ProgressService.CurrentProgress = null;
							this.applicationThread.ReleaseApplicationThread();
							// Completion is signalled after the application thread is released, so
							// the UI-side handler can acquire it.
							job.OperationFinished(operationFailed);
						}
					}
				});
			}

			/// <summary>
			/// Sets the flag and wakes the waiting loop so it can return; the thread is not joined.
			/// </summary>
			public void Dispose()
			{
				lock (this)
				{
					this.disposed = true;
					Monitor.Pulse(this);
				}
			}

			private readonly FormsApplicationThread applicationThread;

			private readonly Thread operationThread;

			private Exception operationException;

			private FormsProgressService.ProgressJob progressJob;

			private volatile bool disposed;
		}
	}
}
