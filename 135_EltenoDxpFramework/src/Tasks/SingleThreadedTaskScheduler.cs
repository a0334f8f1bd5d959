using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Elteno.Dxp.Framework.Tasks {
	/// <summary>
	/// Provides a task scheduler that runs the tasks on a separate thread.
	/// </summary>
	/// <remarks>
	/// This can be used to ensure all code gets to run in a non-reentrant way.
	/// </remarks>
	internal class SingleThreadedTaskScheduler : TaskScheduler, IDisposable {
		/// <summary>
		/// Raised on the scheduler thread itself, after the queue has been disposed.
		/// </summary>
		public event EventHandler ThreadExiting;
		public event EventHandler ThreadStarted;

		/// <summary>
		/// All tasks run one at a time on the single thread owned by this scheduler.
		/// </summary>
		public override int MaximumConcurrencyLevel { get => 1; }

		protected Thread Thread => this.thread;

		private static readonly ILog log = LogManager.GetLogger(typeof(SingleThreadedTaskScheduler));

		private readonly CancellationTokenSource cancellationTokenSource;

		private readonly BlockingCollection<Task> queue;

		private readonly Thread thread;

		public SingleThreadedTaskScheduler(string threadName) {
			this.queue = new BlockingCollection<Task>();
			this.cancellationTokenSource = new CancellationTokenSource();
			this.thread = new Thread(this.Main) {
				IsBackground = true,
				Name = threadName
			};

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
				// STA is requested only on Windows, since apartment states apply only there.
				this.thread.TrySetApartmentState(ApartmentState.STA);
			}
		}

		public void Start() {
			if (this.thread.ThreadState.HasFlag(ThreadState.Unstarted)) {
				this.thread.Start();
			}
			else {
				// This indicates developer error in usage of this class, so throw.
				throw new InvalidOperationException("Attempt to start thread twice.");
			}
		}

		public void Dispose() {
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				// A cancelled token marks an earlier Dispose, so repeated calls do nothing.
				if (this.cancellationTokenSource.IsCancellationRequested) {
					return;
				}

				// Adding is closed before cancelling, so no new task can slip in while the
				// consuming loop stops.
				this.queue.CompleteAdding();
				this.cancellationTokenSource.Cancel();
			}
		}

		protected override IEnumerable<Task> GetScheduledTasks() {
			return this.queue.ToArray();
		}

		protected override void QueueTask(Task task) {
			// After Dispose this throws, since adding is completed and the token is cancelled.
			this.queue.Add(task, this.cancellationTokenSource.Token);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
			// Refusing inline execution keeps every task on the scheduler thread, which is what
			// makes execution non-reentrant.
			return false;
		}

		private void Main() {
			try {
				var threadStarted = this.ThreadStarted;

				if (threadStarted != null) {
					threadStarted(this, EventArgs.Empty);
				}

				// Cancellation ends the loop with OperationCanceledException, so tasks still
				// queued are never run.
				foreach (var task in this.queue.GetConsumingEnumerable(this.cancellationTokenSource.Token)) {
					this.TryExecuteTask(task);
				}
			}
			catch (OperationCanceledException) {
				// Dispose cancelled the loop; the thread exits normally below.
			}
			finally {
				this.queue.Dispose();
			}

			var threadExiting = this.ThreadExiting;

			if (threadExiting != null) {
				threadExiting(this, EventArgs.Empty);
			}
		}
	}
}
