namespace Elteno.Dxp.Framework.ApplicationModel
{
	using System;
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Subclass of <see cref="Progress"/> that takes a <see cref="WorkItem"/>
	/// and sets up the progress object to cancel the operation if cancellation is requested through the
	/// work item.
	/// </summary>
	/// <remarks>
	/// If the progress misses a request to cancel from the work item the response happens
	/// during the next check of cancellation.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class AsynchronousProgress : MonitorableProgress
	{
		/// <summary>
		/// May be null, in which case only explicit cancellation of this progress applies.
		/// </summary>
		private readonly WorkItem currentWorkItem;

		/// <summary>
		/// Construct the progress object
		/// </summary>
		/// <param name="title">The title for the progress object</param>
		/// <param name="description">The description for the progress object</param>
		/// <param name="currentWorkItem">The work item</param>
		public AsynchronousProgress(string title, string description, WorkItem currentWorkItem)
			: base(title, description)
		{
			this.currentWorkItem = currentWorkItem;
			if (this.currentWorkItem != null)
			{
				// Cancellation from the work item is pushed here; if the callback is missed,
				// CheckCancel still polls IsCanceled below.
				this.currentWorkItem.RegisterCancelCallback(Cancel);
			}
		}

		/// <summary>
		/// Checks if this progress has been canceled. This checks to see if the work item
		/// is canceled, or if the progress was explicitly canceled.
		/// </summary>
		public override void CheckCancel()
		{
			if (this.currentWorkItem != null && this.currentWorkItem.IsCanceled)
			{
				throw new ProgressCanceledException();
			}
			base.CheckCancel();
		}
	}
}
