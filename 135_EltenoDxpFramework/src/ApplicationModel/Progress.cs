using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Reports the progress of an operation and lets the operation respond to cancellation.
	/// The work is divided into subtasks; the innermost open subtask receives the reported progress.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class Progress
	{
		internal Progress()
		{
		}

		/// <summary>
		/// Throws a <see cref="ProgressCanceledException"/> if the operation has been canceled.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract void CheckCancel();

		/// <summary>
		/// Reports that one more step of the current subtask has been completed.
		/// </summary>
		[ApiVersion("2.0")]
		public void TryReportProgress()
		{
			this.TryReportProgress(1);
		}

		/// <summary>
		/// Reports that <paramref name="amount"/> more steps of the current subtask have been completed.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract void TryReportProgress(long amount);

		/// <summary>
		/// Starts a subtask that stays current until the next subtask starts or the enclosing one ends.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title)
		{
			this.BeginSubtask(new EmptySubtask(title));
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask with the given title.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title, ProgressOperation operation)
		{
			using (this.BeginSubtask(title))
			{
				operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask with the given title and returns its result.
		/// </summary>
		public T ExecuteSubtask<T>(string title, Func<T> operation)
		{
			using (this.BeginSubtask(title))
			{
				return operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask with the given title, showing <paramref name="description"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title, string description, ProgressOperation operation)
		{
			using (this.BeginSubtask(title, new SimpleIndeterminateProgressFormatter(description)))
			{
				operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask whose progress is reported step by step
		/// without a known total.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title, IndeterminateProgressFormatter progressFormatter, ProgressOperation operation)
		{
			using (this.BeginSubtask(title, progressFormatter))
			{
				operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask whose progress is reported step by step
		/// without a known total, and returns its result.
		/// </summary>
		public T ExecuteSubtask<T>(string title, IndeterminateProgressFormatter progressFormatter, Func<T> operation)
		{
			using (this.BeginSubtask(title, progressFormatter))
			{
				return operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask of <paramref name="totalSteps"/> steps.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title, long totalSteps, DeterminateProgressFormatter progressFormatter, ProgressOperation operation)
		{
			using (this.BeginSubtask(title, totalSteps, progressFormatter))
			{
				operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask of <paramref name="totalSteps"/> steps and returns its result.
		/// </summary>
		public T ExecuteSubtask<T>(string title, long totalSteps, DeterminateProgressFormatter progressFormatter, Func<T> operation)
		{
			using (this.BeginSubtask(title, totalSteps, progressFormatter))
			{
				return operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask of <paramref name="totalSteps"/> steps,
		/// described by <paramref name="progressFormat"/> with the completed and total steps as arguments.
		/// </summary>
		[ApiVersion("2.0")]
		public void ExecuteSubtask(string title, long totalSteps, string progressFormat, ProgressOperation operation)
		{
			using (this.BeginSubtask(title, totalSteps, progressFormat))
			{
				operation();
			}
		}

		/// <summary>
		/// Runs <paramref name="operation"/> as a subtask of <paramref name="totalSteps"/> steps and returns its result.
		/// </summary>
		public T ExecuteSubtask<T>(string title, long totalSteps, string progressFormat, Func<T> operation)
		{
			using (this.BeginSubtask(title, totalSteps, progressFormat))
			{
				return operation();
			}
		}

		/// <summary>
		/// Starts a subtask with the given title; disposing the returned handle ends it.
		/// </summary>
		[ApiVersion("2.0")]
		public IDisposable BeginSubtask(string title)
		{
			return this.BeginSubtask(new Subtask(title));
		}

		/// <summary>
		/// Starts a subtask whose progress is reported without a known total; disposing the returned handle ends it.
		/// </summary>
		[ApiVersion("2.0")]
		public IDisposable BeginSubtask(string title, IndeterminateProgressFormatter progressFormatter)
		{
			return this.BeginSubtask(new IndeterminateSubtask(title, progressFormatter));
		}

		/// <summary>
		/// Starts a subtask of <paramref name="totalSteps"/> steps; disposing the returned handle ends it.
		/// </summary>
		[ApiVersion("2.0")]
		public IDisposable BeginSubtask(string title, long totalSteps, DeterminateProgressFormatter progressFormatter)
		{
			return this.BeginSubtask(new DeterminateSubtask(title, progressFormatter, totalSteps));
		}

		/// <summary>
		/// Starts a subtask of <paramref name="totalSteps"/> steps, described by <paramref name="progressFormat"/>
		/// with the completed and total steps as arguments; disposing the returned handle ends it.
		/// </summary>
		[ApiVersion("2.0")]
		public IDisposable BeginSubtask(string title, long totalSteps, string progressFormat)
		{
			return this.BeginSubtask(title, totalSteps, new SimpleDeterminateProgressFormatter(progressFormat));
		}

		/// <summary>
		/// Gets whether the operation has been canceled.
		/// </summary>
		internal abstract bool IsCanceled();

		/// <summary>
		/// Pushes <paramref name="subtask"/> as the current subtask; disposing the returned handle pops it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract IDisposable BeginSubtask(Subtask subtask);

		/// <summary>
		/// Registers an action to run when the operation is canceled; disposing the returned handle unregisters it.
		/// </summary>
		internal abstract IDisposable RegisterCancelCallback(Action action);

		/// <summary>
		/// Runs the operation under this progress.
		/// </summary>
		internal abstract TResult Start<TResult>(Func<TResult> action);

		/// <summary>
		/// Runs the operation, which gives no result, under this progress.
		/// </summary>
		internal void Start(Action action)
		{
			Start<bool>(() =>
			{
				action();
				return true;
			});
		}

		/// <summary>
		/// Runs the enumerating operation under this progress.
		/// </summary>
		internal abstract IEnumerable<TYield> Start<TYield>(Func<IEnumerable<TYield>> action);

		/// <summary>
		/// Asks that the progress be shown as text rather than as a graphical indicator.
		/// </summary>
		internal virtual void ForceTextLayout()
		{
		}
	}
}
