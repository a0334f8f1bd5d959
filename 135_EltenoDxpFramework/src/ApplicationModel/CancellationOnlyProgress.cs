using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Provides progress that translates all status updates to a wrapped progress object but has its own copy of title and description
	/// which makes it possible to do nested modal subtasks.
	/// </summary>
	internal sealed class CancellationOnlyProgress : MonitorableProgress
	{

		/// <summary>
		/// Initializes a new instance of the CancellationOnlyProgress class.
		/// </summary>
		/// <param name="title">The title of the operation.</param>
		/// <param name="description">The description of the operation.</param>
		/// <param name="parentProgress">The parent progress.</param>
		public CancellationOnlyProgress(string title, string description, Progress parentProgress)
			: base(title, description)
		{
			Robustness.ValidateArgumentNotNull("parentProgress", parentProgress);
			this.parentProgress = parentProgress;
		}

		/// <summary>
		/// Throws an exception if cancellation has been requested and forwards the cancellation check to
		/// the wrapped progress object
		/// </summary>
		public override void CheckCancel()
		{
			// Own cancellation is checked before the parent's, so nested subtasks can be canceled
			// without canceling the parent.
			base.CheckCancel();
			this.parentProgress.CheckCancel();
		}

		/// <summary>
		/// Forwards the call to the wrapped progress object.
		/// </summary>
		/// <param name="amount">The new progress.</param>
		public override void TryReportProgress(long amount)
		{
			// Progress amounts and subtasks go to the parent so the outer indicator keeps
			// advancing; only title and description are kept locally.
			this.parentProgress.TryReportProgress(amount);
		}

		internal override IDisposable BeginSubtask(Subtask subtask)
		{
			return this.parentProgress.BeginSubtask(subtask);
		}

		internal override Subtask TopMostLongLivedOperation(int threshold = 512)
		{
			// The long-lived operation is looked up on the parent when it supports it, because
			// subtasks are begun there and not here.
			if (this.parentProgress is MonitorableProgress mp)
			{
				return mp.TopMostLongLivedOperation(threshold);
			}
			return base.TopMostLongLivedOperation(threshold);
		}

		internal override bool IsCanceled()
		{
			return base.IsCanceled() || this.parentProgress.IsCanceled();
		}

		private readonly Progress parentProgress;
	}
}
