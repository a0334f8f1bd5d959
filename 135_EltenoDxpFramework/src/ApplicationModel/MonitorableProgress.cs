using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Linq;
using log4net;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents the progress of some workload.
	/// </summary>
	internal class MonitorableProgress : Progress
	{
		/// <summary>
		/// Logger shared by all instances; used for tracing the cancel path and callback
		/// registration.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(MonitorableProgress));

		/// <summary>
		/// Guards status, subtask stack and list, children, layout flag and message override.
		/// Cancel callbacks are always invoked outside it.
		/// </summary>
		private  readonly object						lockObject							 = new object();

		private bool									canceling;
		/// <summary>
		/// Stack holds the currently open subtasks, innermost on top; the list keeps every subtask
		/// ever begun, in start order.
		/// </summary>
		private readonly Stack<Subtask>					subtaskStack						 = new Stack<Subtask>();
		private readonly List<Subtask>					subtaskList							 = new List<Subtask>();

		private readonly Stopwatch						stopwatch							 = new Stopwatch();

		private readonly CallbackRegistry				cancelCallbacks;

		private readonly bool							visible;

		private DateTime?								finishTime;

		private Status									status;

		private readonly List<MonitorableProgress>		children							 = new List<MonitorableProgress>();

		private bool									forceTextLayout;

		private string									userMessageOverride;
		
		/// <summary>
		/// Progress created directly is always visible; only CreateChild can make an invisible one.
		/// </summary>
		internal MonitorableProgress(string title, string description)
			: this(title, description, true)
		{
		}
		
		public Guid Id { get; } = Guid.NewGuid();
		
		/// <summary>
		/// Title and description must be non-null; child progresses pass an empty description.
		/// Status starts as Waiting and is never set back to it.
		/// </summary>
		private MonitorableProgress(string title, string description, bool visible)
		{
			Robustness.ValidateArgumentNotNull("title", title);
			Robustness.ValidateArgumentNotNull("description", description);
			Title		  = title;
			Description	  = description;

			this.cancelCallbacks = new CallbackRegistry();
			this.visible = visible;
			this.status = Status.Waiting;
		}

		/// <summary>
		/// Gets the title of this instance.
		/// </summary>
		/// <remarks>The title is the shorter variant of the description,
		/// i.e. it shoud describe the overall operation in a few words.</remarks>
		public virtual string Title { get; }

		/// <summary>
		/// Gets the description of this instance.
		/// </summary>
		/// <remarks>The description compltements the title,
		/// i.e. it can give more of the details in a sentence.</remarks>
		public string Description { get; }

		internal Subtask CurrentSubTask
		{
			get
			{
				lock (this.lockObject)
				{
					if (this.subtaskStack.Count > 0)
					{
						return this.subtaskStack.Peek();
					}
					return null;
				}
			}
		}

		internal virtual List<Subtask> Subtasks
		{
			get
			{
				lock (this.lockObject)
				{
					return new List<Subtask>(this.subtaskList);
				}
			}
		}

		private bool IsFinished
		{
			get
			{
				lock (this.lockObject)
				{
					// Waiting and Running both count as not finished.
					return this.status == Status.Completed || this.status == Status.Failed || this.status == Status.Canceled;
				}
			}
		}

		internal bool IsRunning
		{
			get
			{
				lock (this.lockObject)
				{
					return this.status == Status.Running;
				}
			}
		}

		internal string UserMessageOverride
		{
			get
			{
				lock (this.lockObject)
				{
					return this.userMessageOverride;
				}
			}
		}

		internal IReadOnlyList<MonitorableProgress> Children
		{
			get
			{
				lock (this.lockObject)
				{
					return new List<MonitorableProgress>(this.children).AsReadOnly();
				}
			}
		}

		internal IReadOnlyList<MonitorableProgress> VisibleChildren
		{
			get
			{
				lock (this.lockObject)
				{
					// Only visible children are returned, but invisible ones are still cancelled
					// and still block finishing in SetStatus.
					return new List<MonitorableProgress>(this.children.Where(c => c.visible)).AsReadOnly();
				}
			}
		}

		internal virtual TimeSpan Elapsed
		{
			get
			{
				lock (this.lockObject)
				{
					return this.stopwatch.Elapsed;
				}
			}
		}

		/// <summary>
		/// Gets the finish time, or null if the progress hasn't been finished.
		/// </summary>
		public virtual DateTime? FinishTime
		{
			get
			{
				// A finish time left from an earlier finish is hidden while the progress is
				// running again.
				if (!this.IsFinished)
				{
					return null;
				}
				return this.finishTime;
			}
		}
		
		public override void TryReportProgress(long amount)
		{
			// Negative amounts are rejected; reports are dropped silently when there is no subtask
			// or the top one is not incremental.
			Robustness.ValidateArgumentRange("amount", 0, long.MaxValue, amount);
			var subTask = CurrentSubTask as IncrementalSubtask;
			subTask?.ReportProgress(amount);
		}

		public override void CheckCancel()
		{
			// Read without the lock, so a cancel on another thread may be seen only on a later
			// check.
			if (this.canceling)
			{
				throw new ProgressCanceledException();
			}
		}

		internal Status GetStatus()
		{
			lock (this.lockObject)
			{
				return this.status;
			}
		}

		//force doctool to exclude internal class from documentation.
		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#", Justification = "Has to be a special handle class.")]
		[DoNotUseOutsideAssembly]
		internal void PopSubtask(Subtask subtask)
		{
			lock (this.lockObject)
			{
				// Empty subtasks are never pushed, so popping one is a no-op.
				if (subtask is EmptySubtask)
				{
					return;
				}
				//happens if subtasks were started but not finished
				if (this.subtaskStack.Count > 0 && this.subtaskStack.Peek() is EmptySubtask)
				{
					this.subtaskStack.Pop();
				}

				// Pops must mirror begins in reverse order; an out-of-order pop throws instead of
				// unwinding several levels. With an empty stack, Peek throws
				// InvalidOperationException.
				if (ReferenceEquals(this.subtaskStack.Peek(), subtask) == false)
				{
					throw new InvalidOperationException("Attempt to pop a subtask which is not on top of the stack. " +
						"The likely cause of this error is that a subtask handle was not properly disposed.");
				}
				this.subtaskStack.Pop();
			}
		}

		//force doctool to exclude internal class from documentation.
		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#", Justification = "Has to be a special handle class.")]
		[DoNotUseOutsideAssembly]
		internal override IDisposable BeginSubtask(Subtask subtask)
		{
			lock (this.lockObject)
			{
				//happens if subtasks were started but not finished
				if (this.subtaskStack.Count > 0 && this.subtaskStack.Peek() is EmptySubtask)
				{
					this.subtaskStack.Pop();
				}
				if (this.subtaskStack.Count > 0)
				{
					// Nesting is recorded by pointing the new subtask at the one currently on top;
					// the outermost subtask keeps its parent unset.
					subtask.ParentScope = this.subtaskStack.Peek();
				}
				this.subtaskStack.Push(subtask);
				this.subtaskList.Add(subtask);
			}
			// Disposing the returned handle is expected to pop this subtask again.
			return new MonitorableSubTaskHandle(this, subtask);
		}

		internal virtual Subtask TopMostLongLivedOperation(int threshold = 512)
		{
			DateTime now = DateTime.UtcNow;
			lock (this.lockObject)
			{
				// Stack enumeration runs from the top down, so the innermost subtask older than
				// the threshold wins. With the default 512 ms, a subtask started 600 ms ago
				// qualifies and one started 300 ms ago does not.
				foreach (Subtask task in this.subtaskStack)
				{
					if (now.Subtract(task.StartTimeUtc).TotalMilliseconds >= threshold)
					{
						return task;
					}
				}
				return null;
			}
		}

		internal void Cancel()
		{
			TraceLogger.Trace(Log, "Cancelling and retrieving callbacks.");
			Action invoker;
			lock (this.lockObject)
			{
				// The flag is set before callbacks are collected, so RegisterCancelCallback, also
				// under the lock, either registers in time to be collected or invokes the action
				// itself.
				this.canceling = true;
				//only one thread can invoke the callbacks (yes : nested callbacks are possible)
				invoker = this.cancelCallbacks.GetCallbackInvoker();
			}
			//invoke can throw exceptions (it wraps all callbacks),
			//so make sure it is outside the lock
			TraceLogger.Trace(Log, "Invoking callbacks.");
			invoker();
			TraceLogger.Trace(Log, "Finished invoking callbacks.");

			// Children are cancelled from a snapshot after this progress's own callbacks. If a
			// callback throws, the children are not reached.
			foreach (MonitorableProgress childProgress in this.Children)
			{
				childProgress.Cancel();
			}
		}

		internal override bool IsCanceled()
		{
			lock (this.lockObject)
			{
				return this.canceling;
			}
		}
		
		internal void ExplicitlySetStarted()
		{
			this.SetStatus(Status.Running);
		}

		private void SetStatus(Status status, string userMessage = null)
		{
			lock (this.lockObject)
			{
				this.status = status;
				this.userMessageOverride = userMessage;
				switch (status)
				{
					case Status.Waiting:
						// Waiting is only set by the constructor, so this shouldn't happen.
						throw new NotImplementedException();
					case Status.Running:
						this.finishTime = null;
						// Stopwatch.Start resumes rather than resets, so a restarted progress
						// keeps adding to its elapsed time.
						this.stopwatch.Start();
						break;
					case Status.Completed:
					case Status.Failed:
					case Status.Canceled:
						// Every child must have left Running first; a child still Waiting does not
						// block finishing.
						Robustness.Validate(this.children.TrueForAll(c => !c.IsRunning), "Can't be finished before children are finished.");
						this.stopwatch.Stop();
						this.finishTime = DateTime.Now;
						break;
				}
			}
		}

		internal override IEnumerable<T> Start<T>(Func<IEnumerable<T>> action)
		{
			// Only completion is decided in the finally block. Failure and cancel statuses are set
			// by HandleException through the callback.
			bool successfullyCompleted = true;
			try
			{
				this.SetStatus(Status.Running);
				IEnumerable<T> enumeration = action();

				// Returning true from the handler appears to stop enumeration without rethrowing,
				// so callers see a shorter sequence instead of the exception.
				foreach (T item in enumeration.EnumerateWithExceptionHandling((Exception e) =>{ 
					this.HandleException(e); 
					successfullyCompleted = false; 
					return true; 
					}))
				{
					yield return item;
				}
			}
			finally
			{
				// This also runs when the consumer stops enumerating early, which then counts as
				// completed.
				if (successfullyCompleted)
				{
					this.SetStatus(Status.Completed);
				}
			}
		}

		internal override T Start<T>(Func<T> action)
		{
			this.SetStatus(Status.Running);
			try
			{
				T result = action();
				this.SetStatus(Status.Completed);
				return result;
			}
			catch (Exception e)
			{
				this.HandleException(e);
				// The status is set before rethrowing, so observers see Failed or Canceled even if
				// the caller swallows the exception.
				throw;
			}
		}

		private void HandleException(Exception e)
		{
			e = ExceptionHelper.Unwrap(e);
			//Use flatten to merge all nested aggregate exceptions and see if
			//all inner exceptions are canceled exceptions.
			List<Exception> exceptions = new List<Exception>();
			var ae = e as AggregateException;
			if (ae != null) 
			{
				exceptions.AddRange(ae.Flatten().InnerExceptions);
			}
			else 
			{
				exceptions.Add(e);
			}
			// Only when every flattened inner exception is a cancellation does this count as
			// canceled. One real error among cancellations makes it Failed with that error's
			// message.
			if (exceptions.All(ex => ExceptionHelper.IsOfType(typeof(CanceledException), ex, true))) 
			{
				this.SetStatus(Status.Canceled);
			}
			else 
			{
				// We pass a simplified user message here. It's redundant to include the full
				// stack trace; also, the title text and user message quickly run out of space
				// if we do.
				string userMessage = ExceptionHelper.GetUserMessage(exceptions.First(ex => !ExceptionHelper.IsOfType(typeof(CanceledException), ex, true)));
				this.SetStatus(Status.Failed, userMessage);
			}
		}

		internal override void ForceTextLayout()
		{
			lock (this.lockObject)
			{
				this.forceTextLayout = true;
			}
		}

		internal bool UseTextLayout
		{
			get
			{
				lock (this.lockObject)
				{
					if (this.forceTextLayout) return true;
					// Text layout is forced for the whole tree if any visible descendant forces
					// it.
					return this.children.Any(c => c.visible && c.UseTextLayout);
				}
			}
		}

		internal enum Status
		{
			Waiting,
			Running,
			Completed,
			Failed,
			Canceled
		}

		internal override IDisposable RegisterCancelCallback(Action action)
		{
			lock (this.lockObject)
			{
				if (this.canceling)
				{
					MonitorableProgress.Log.Debug("Already canceled, invoking callback directly.");
				}
				else
				{
					TraceLogger.Trace(Log, "Registering cancel callback.");
					return this.cancelCallbacks.Register(action);
				}
			}
			// Runs outside the lock so the callback can reenter this progress. Null is returned
			// because nothing was registered to dispose.
			action();
			return null;
		}

		internal void ExplicitlySetFinished()
		{
			this.SetStatus(Status.Completed);
		}

		internal void ExplicitlySetCanceled()
		{
			this.SetStatus(Status.Canceled);
		}

		internal MonitorableProgress CreateChild(string title, bool visible = true)
		{
			// The finished check and the add are not under one lock, so a parent finishing
			// concurrently can still gain a child.
			Robustness.Validate(!this.IsFinished, "Can't add child to finished progress.");

			// The parent keeps its own cancellation state while the child has its own; a parent
			// already canceled passes that on right away below.
			var child = new MonitorableProgress(title, string.Empty, visible);
			lock (this.lockObject)
			{
				this.children.Add(child);
			}
			if (this.IsCanceled())
			{
				// should only happen if the user canceled this parent progress before starting child.
				child.Cancel();
			}

			return child;
		}

		/// <summary>
		/// Makes this the current progress of the calling thread until the returned handle is
		/// disposed, which puts back the progress that was current before.
		/// </summary>
		internal IDisposable SetAsCurrentProgress()
		{
			Progress oldProgress = ProgressService.CurrentProgress;
			ProgressService.CurrentProgress = this;
			return new DisposableAction(() => ProgressService.CurrentProgress = oldProgress);
		}

		/// <summary>
		/// Runs the action on the calling thread with this as the current progress and with the
		/// given application thread settings applied; both are put back afterwards, also when
		/// the action throws.
		/// </summary>
		internal void SetCurrentProgressAndApplicationThreadSettings(ApplicationThreadSettings applicationThreadSettings, Action action)
		{
			Robustness.ValidateArgumentNotNull("applicationThreadSettings", applicationThreadSettings);
			Robustness.ValidateArgumentNotNull("action", action);

			using (this.SetAsCurrentProgress())
			{
				applicationThreadSettings.ImpersonateWithNoCheck(action);
			}
		}

		internal MonitorableProgress CreateWrappedChild(MonitorableProgress progressToWrap)
		{
			var wrappedProgress = new WrappedProgress(progressToWrap);
			lock (this.lockObject)
			{
				this.children.Add(wrappedProgress);
			}
			if (this.IsCanceled())
			{
				// should only happen if the user canceled this parent progress before starting child.
				wrappedProgress.Cancel();
			}

			return wrappedProgress;
		}

		/// <summary>
		/// Adapter that lets another progress appear as a child. Timing, title, subtasks and finish
		/// time come from the wrapped instance, but status and cancellation stay with this wrapper.
		/// </summary>
		private class WrappedProgress : MonitorableProgress
		{
			private readonly MonitorableProgress progress;

			public override DateTime? FinishTime
			{
				get
				{
					return this.progress.FinishTime;
				}
			}

			public WrappedProgress(MonitorableProgress progress)
				: base(string.Empty, string.Empty)
			{
				this.progress = progress;
			}

			internal override Subtask TopMostLongLivedOperation(int threshold = 512)
			{
				return this.progress.TopMostLongLivedOperation(threshold);
			}

			public override string Title
			{
				get
				{
					return this.progress.Title;
				}
			}

			internal override List<Subtask> Subtasks
			{
				get
				{
					return this.progress.Subtasks;
				}
			}

			internal override TimeSpan Elapsed
			{
				get
				{
					return this.progress.Elapsed;
				}
			}

			internal override MonitorableProgress ActualProgress
			{
				get
				{
					// Follows nested wrappers down to the innermost real progress.
					return this.progress.ActualProgress;
				}
			}
		}

		internal virtual MonitorableProgress ActualProgress {
			get {
				return this;
			}
		}
	}
}
