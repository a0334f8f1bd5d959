using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents a virtual thread that is associated with the application model
	/// and that has no GUI functionality.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Invoked dynamically.")]
	internal abstract class HeadlessApplicationThreadBase : ApplicationThread
	{
		private readonly Queue<InvocationAttempt> invocationQueue;
		/// <summary>
		/// Guards the queue and the shutdown flag; all Wait and Pulse calls use this object.
		/// </summary>
		private readonly object syncRoot = new object();
		/// <summary>
		/// Initializes a new instance of the <see cref="HeadlessApplicationThreadBase"/> class.
		/// </summary>
		internal HeadlessApplicationThreadBase()
			: base(ApplicationThreadSettings.CreateFromCurrentThread())
		{
			invocationQueue = new Queue<InvocationAttempt>();
		}

		/// <summary>
		/// Performs method on application thread and then returns to the caller.
		/// </summary>
		/// <inheritdoc cref="ApplicationThread.Invoke(ApplicationInvocation)"/>
		public override void Invoke(ApplicationInvocation method)
		{
			this.PerformInvocation(method, true);
		}

		/// <summary>
		/// Triggers a call to performs method on application thread and then returns to the caller.
		/// </summary>
		/// <inheritdoc cref="ApplicationThread.InvokeAsynchronously(ApplicationInvocation)"/>
		public override void InvokeAsynchronously(ApplicationInvocation method)
		{
			this.PerformInvocation(method, false);
		}

		/// <summary>
		/// Performs method on application thread and then returns to the caller.
		/// </summary>
		internal override void STAInvoke(ApplicationInvocation method)
		{
			this.Invoke(method);
		}

		/// <summary>
		/// Performs a method on the UI thread of the current application thread and gives the method permission to start 
		/// transactions, regardless of whether there is any other transaction active when the delegate is invoked.
		/// The function is regarded as completed when it returns (regardless of if transactions are active or not).
		/// </summary>
		internal override void InvokeOnUIThreadAndTransferTransactionStartPermission(ApplicationInvocation method)
		{
			this.ValidateOnApplicationThread();
			method.Invoke();
		}


		/// <summary>
		/// Request a GUI operation from the dedicated GUI thread.
		/// </summary>
		/// <remarks>
		/// In a headless environment no dialogs can be shown; every prompt request is answered with <see cref="PromptResult.Cancel"/>.
		/// </remarks>
		/// <param name="title">Optional text to be displayed as a dialog title. Can be <c>null</c>.</param>
		/// <param name="description">Optional text to be displayed in the dialog.</param>
		/// <param name="promptingApplicationInvocation">The method to invoke.</param>
		internal override void ExecutePromptingOperation(string title, string description, PromptingApplicationInvocation promptingApplicationInvocation)
		{
			this.ValidateOnApplicationThread();

			// The invocation yields its requests, and each is cancelled because no dialog can be
			// shown here.
			this.ExecuteOnCurrentThread(delegate
			{
				IEnumerable<PromptRequest> parameters = promptingApplicationInvocation();
				foreach (PromptRequest request in parameters)
				{
					request.PromptResult = PromptResult.Cancel;
				}
			});
		}

		/// <summary>
		/// Starts the consumer loop for the application calls.
		/// </summary>
		/// <param name="jobToPerform">The job to perform (often an invocation of an action mod)</param>
		/// <param name="silentInvocations">If <c>true</c>, exceptions from queued invocations neither stop the loop nor are rethrown.</param>
		internal void StartInvocationLoop([InstantHandle]Executor jobToPerform, bool silentInvocations = false)
		{
			// Captured on the calling thread so the job thread runs against the same document
			// view.
			DocumentView documentView = DocumentView.Current; 
			bool shutdown = false;
			List<Exception> jobExceptions = new List<Exception>();
			var analysisThread = new Thread(() =>
			{
				try
				{
					this.ApplicationThreadSettings.Impersonate(delegate
					{
						using (DocumentView.BeginUse(documentView))
						{
							jobToPerform();
						}
					});
				}
				catch (Exception ex)
				{
					lock (jobExceptions)
					{
						jobExceptions.Add(ex);
					}
				}
				finally
				{
					// Set under the lock with a pulse so the consume loop wakes and can exit once
					// the queue drains.
					lock (this.syncRoot)
					{
						shutdown = true;
						Monitor.PulseAll(syncRoot);
					}
				}
			});
			// A background thread does not keep the process alive if the loop exits early.
			analysisThread.IsBackground = true;
			// Apartment state only applies on Windows.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				analysisThread.SetApartmentState(this.GetApartmentState());
			analysisThread.Start();
			// Consume loop
			do
			{
				InvocationAttempt item;
				lock (this.syncRoot)
				{
					while (!shutdown && invocationQueue.Count == 0)
						Monitor.Wait(this.syncRoot);
					// Queued items are still run after shutdown; the loop ends only when both
					// shutdown is set and the queue is empty.
					if (shutdown && invocationQueue.Count == 0)
						break;
					item = invocationQueue.Dequeue();
					// Wakes WaitForEmptyInvocationQueue and others waiting on a queue change.
					Monitor.PulseAll(this.syncRoot);
				}

				// Runs outside the lock so the invocation can enqueue further work without
				// deadlocking.
				item.Execute();

				if (item.Exception != null && !silentInvocations)
				{
					lock (jobExceptions)
					{
						jobExceptions.Add(item.Exception);
					}
					// A failing invocation stops the loop unless silent; items still queued are
					// then not run.
					break;
				}
			} while (true);

			lock (jobExceptions)
			{
				if (jobExceptions.Count == 1)
				{
					// A single failure is wrapped directly; several are wrapped together in one
					// AggregateException.
					throw ExceptionHelper.TargetInvocation(jobExceptions[0]);
				}
				else if (jobExceptions.Count > 1)
				{
					throw ExceptionHelper.TargetInvocation(new AggregateException(jobExceptions));
				}
			}
		}

		/// <summary>
		/// Forces any invocation in the invocation queue to be performed. All invocations made during the flush are also performed. 
		/// </summary>
		/// <param name="periodOfSilence">
		/// A number of milliseconds that must elapse without any act of work before the flush is considered done.
		/// </param>
		internal void FlushInvocationsQueue(int periodOfSilence = 0)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			while (true)
			{
				InvocationAttempt item;
				lock (this.syncRoot)
				{
					if (this.invocationQueue.Count == 0)
					{
						if (periodOfSilence > 0)
						{
							// Deadline for the silence period; each new item restarts it because
							// the loop begins again.
							DateTime start = DateTime.UtcNow.Add(TimeSpan.FromMilliseconds(periodOfSilence));
							int time = periodOfSilence;
							while (time > 0 && this.invocationQueue.Count == 0)
							{
								Monitor.Wait(this.syncRoot, time);
								// Remaining time is recomputed after each wake, so spurious wakes
								// do not extend the total wait.
								time = (int)start.Subtract(DateTime.UtcNow).TotalMilliseconds;
							}
							if (this.invocationQueue.Count > 0)
								continue;
						}
						break;
					}

					item = this.invocationQueue.Dequeue();
					Monitor.PulseAll(this.syncRoot);
				}
				item.Execute();
			}
		}

		/// <summary>
		/// Waits for the invocation queue to be empty.
		/// </summary>
		/// <param name="timeout">
		/// The longest time in milliseconds to wait for each change of the queue. Pass <see cref="Timeout.Infinite"/> to wait indefinitely.
		/// </param>
		/// <returns>
		/// <c>true</c> if the queue is empty, <c>false</c> if a timeout occurs.
		/// </returns>
		internal bool WaitForEmptyInvocationQueue(int timeout)
		{
			lock (this.syncRoot)
			{
				while (this.invocationQueue.Count > 0)
				{
					// The timeout applies to each wait, not in total, so the whole call can take
					// longer than it.
					if (!Monitor.Wait(this.syncRoot, timeout))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Enqueues the invocations and perform as per desired, and not blocking the loop if the thread is same.
		/// </summary>
		/// <param name="applicationInvocation">Method to invoke.</param>
		/// <param name="shallBeSynchronous">Whether to wait until the method has been performed.</param>
		private void PerformInvocation(ApplicationInvocation applicationInvocation, bool shallBeSynchronous)
		{
			// A synchronous call from the application thread runs inline, since queueing it would
			// wait on the thread that must run it.
			if (this.IsCurrentThreadApplicationThread & shallBeSynchronous)
			{
				try
				{
					applicationInvocation();
				}
				catch (Exception e)
				{
					throw ExceptionHelper.TargetInvocation(e);
				}
			}
			else
			{
				// Asynchronous calls are queued even from the application thread and run later by
				// the loop.
				var invocationPackage = new InvocationAttempt(applicationInvocation, !shallBeSynchronous);
				lock (this.syncRoot)
				{
					invocationQueue.Enqueue(invocationPackage);
					Monitor.PulseAll(this.syncRoot);
				}
				if (shallBeSynchronous)
				{
					// Blocks the caller until the loop on the application thread runs this item.
					invocationPackage.WaitUntilPerformed();
				}
			}
		}

		/// <summary>
		/// Executes the operation on the main thread immediately without adding to the invocation queue.
		/// </summary>
		/// <param name="applicationInvocation">Method to invoke.</param>
		private void ExecuteOnCurrentThread(ApplicationInvocation applicationInvocation)
		{
			this.ValidateOnApplicationThread();

			try
			{
				applicationInvocation();
			}
			catch (Exception e)
			{
				throw ExceptionHelper.TargetInvocation(e);
			}
		}
	}
}
