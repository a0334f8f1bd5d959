/*
 * Runs sub-operations one after another rather than concurrently. Each Execute* call creates or
 * wraps a child progress, records it and queues a closure. Nothing runs until Execute is called,
 * which invokes the queued closures in registration order. Each closure completes a
 * TaskCompletionSource whose task was already returned inside an AsyncResult, so a result is only
 * available once Execute has reached its operation. The recorded progress list is shared with
 * Cancel, ExplicitlySetFinished and ExplicitlySetCanceled, which act on each monitorable progress
 * registered so far.
 */
namespace Elteno.Dxp.Data.AsyncImport
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Elteno.Dxp.Framework.ApplicationModel;

	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal sealed class SequentialProgressHandler : ProgressHandler
	{
		private readonly List<Action> operations;
		private readonly List<Progress> progresses;
		private readonly Progress parentProgress;

		public SequentialProgressHandler(Progress parentProgress)
		{
			this.parentProgress = parentProgress;
			this.operations = new List<Action>();
			this.progresses = new List<Progress>();
		}

		private Progress CreateSubProgress(string title, bool visible)
		{
			// Without a monitorable parent, a progress that ignores reports is used, so operations
			// still run.
			MonitorableProgress? monitorableProgress = this.parentProgress as MonitorableProgress;
			if (null == monitorableProgress)
			{
				// This can happen when we call methods directly on DataManager instead of going through DocumentOperation
				return new IgnoringReportsProgress();
			}

			return monitorableProgress.CreateChild(title, visible);
		}

		private List<Progress> GetProgresses()
		{
			// Returns a snapshot taken under the lock, so callers iterate without holding the lock
			// while new progresses are added.
			lock (this.progresses)
			{
				return new List<Progress>(this.progresses);
			}
		}

		internal void Cancel()
		{
			foreach (Progress progress in this.GetProgresses())
			{
				MonitorableProgress? monitorableProgress = progress as MonitorableProgress;
				monitorableProgress?.Cancel();
			}
		}

		internal void ExplicitlySetFinished()
		{
			foreach (Progress progress in this.GetProgresses())
			{
				MonitorableProgress? monitorableProgress = progress as MonitorableProgress;
				monitorableProgress?.ExplicitlySetFinished();
			}
		}

		internal void ExplicitlySetCanceled(int startIndex = 0)
		{
			var localProgresses = this.GetProgresses();

			for (int i = startIndex; i < localProgresses.Count; i++)
			{
				MonitorableProgress? monitorableProgress = localProgresses[i] as MonitorableProgress;
				monitorableProgress?.ExplicitlySetCanceled();
			}
		}

		internal void Execute()
		{
			// An exception from an operation propagates out of this loop, so later queued
			// operations do not run.
			for (int i = 0; i < this.operations.Count; i++)
			{
				this.operations[i]();
			}
		}

		internal override AsyncTree.AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(string title, System.Func<ProgressHandler, T> operation,
			params AsyncTree.AsyncResult[] dependencies)
		{
			Progress subProgress = this.CreateSubProgress(title, true);
			List<MonitorableProgress> progressesForDependencies = new List<MonitorableProgress>();
			foreach (var dependency in dependencies)
			{
				progressesForDependencies.AddRange(dependency.GetProgresses());
			}
			// Dependencies only contribute their progresses here; execution order comes from queue
			// position alone.
			return ExecuteDeferredAsyncSubOperation(subProgress, operation, progressesForDependencies, dependencies);
		}

		internal override AsyncTree.AsyncResult<T> ExecuteAsyncSubOperation<T>(string title, System.Func<ProgressHandler, T> operation)
		{
			Progress subProgress = this.CreateSubProgress(title, true);
			return this.ExecuteAsyncSubOperation(subProgress, operation, new List<MonitorableProgress>());
		}

		internal override AsyncTree.AsyncResult<T> ExecuteAsyncSubOperationWithWrappedProgress<T>(MonitorableProgress progressToWrap,
			List<MonitorableProgress> progressesForDependencies,
			System.Func<ProgressHandler, T> operation)
		{
			MonitorableProgress? monitorableProgress = this.parentProgress as MonitorableProgress;
			// When the parent is not monitorable the conditional call yields null, and a
			// report-ignoring progress is used instead.
			Progress subProgress = (Progress)monitorableProgress?.CreateWrappedChild(progressToWrap) ?? new IgnoringReportsProgress();

			return this.ExecuteAsyncSubOperation(subProgress, operation, progressesForDependencies);
		}

		internal override AsyncTree.AsyncResult<T> ExecuteInvisibleAsyncSubOperation<T>(System.Func<ProgressHandler, T> operation)
		{
			Progress subProgress = this.CreateSubProgress(String.Empty, false);
			return this.ExecuteAsyncSubOperation(subProgress, operation, new List<MonitorableProgress>());
		}

		internal override AsyncTree.AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(Progress subProgress, System.Func<ProgressHandler, T> operation,
			List<MonitorableProgress> progressesForDependencies,
			params AsyncTree.AsyncResult[] dependencies)
		{
			return this.ExecuteAsyncSubOperation(subProgress, operation, progressesForDependencies);
		}

		private AsyncTree.AsyncResult<T> ExecuteAsyncSubOperation<T>(Progress subProgress, System.Func<ProgressHandler, T> operation, List<MonitorableProgress> progressesForDependencies)
		{
			TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
			int nextProgressIndex;

			lock (this.progresses)
			{
				this.progresses.Add(subProgress);
				// The count after adding is this progress's index plus one, which is the index of
				// the next registered progress; the third registration stores 3.
				nextProgressIndex = this.progresses.Count;
			}

			this.operations.Add(() =>
			{
				// The thread-wide current progress is switched to the sub-progress for the
				// operation and restored in finally, even on failure.
				Progress oldProgress = ProgressService.CurrentProgress;
				try
				{
					subProgress.CheckCancel();
					ProgressService.CurrentProgress = subProgress;
					T result = subProgress.Start(() => operation(this));
					tcs.SetResult(result);
				}
				catch (Exception e)
				{
					// On failure the task is faulted, and each progress registered after this one
					// is marked canceled because Execute stops here. The exception is then
					// rethrown.
					tcs.SetException(e);
					this.ExplicitlySetCanceled(nextProgressIndex);
					throw;
				}
				finally
				{
					ProgressService.CurrentProgress = oldProgress;
				}
			});

			return new AsyncTree.AsyncResult<T>(tcs.Task, subProgress, progressesForDependencies, this);
		}
	}
}
