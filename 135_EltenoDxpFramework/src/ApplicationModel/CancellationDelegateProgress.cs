namespace Elteno.Dxp.Framework.ApplicationModel
{
	using System;

	/// <summary>
	/// Derives from Progress to provide polling cancellation.
	/// </summary>
	internal sealed class CancellationDelegateProgress : MonitorableProgress
	{
		private readonly Func<bool> cancelCheck;
		private readonly Progress parentProgress;
		private readonly bool ignoreOtherCancellations;

		/// <summary>
		/// Initializes a new instance of the CancellationDelegateProgress class.
		/// </summary>
		public CancellationDelegateProgress(string title, string description, Func<bool> cancelCheck, Progress parentProgress, bool ignoreOtherCancellations = false)
			: base(title, description)
		{
			this.cancelCheck = cancelCheck;
			this.parentProgress = parentProgress;
			this.ignoreOtherCancellations = ignoreOtherCancellations;
		}

		/// <summary>
		/// All reporting methods will throw a ProgressCanceledException when the user
		/// requests cancelation.
		/// </summary>
		/// <exception cref="ProgressCanceledException">Thrown when the action is canceled.</exception>
		public override void CheckCancel()
		{
			// The delegate is polled on every check; a true result also marks this progress
			// canceled so later IsCanceled calls see it.
			if (this.cancelCheck())
			{
				this.Cancel();
				throw new ProgressCanceledException();
			}
			// With ignoreOtherCancellations set, only the delegate can cancel; both parent and own
			// cancellation are disregarded.
			if (!this.ignoreOtherCancellations)
			{
				this.parentProgress.CheckCancel();
			    base.CheckCancel();
			}
		}

		internal override bool IsCanceled()
		{
			if (this.cancelCheck())
			{
				this.Cancel();
				return true;
			}
			if (!this.ignoreOtherCancellations)
			{
				return this.parentProgress.IsCanceled() || base.IsCanceled();
			}
			return false;
		}
	}
}
