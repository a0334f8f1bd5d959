using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Event arguments for the
	/// <see cref="AsynchronousTaskManager.TaskFinished"/> event.
	/// </summary>
	[DataAccessApi]
	public sealed class AsynchronousTaskFinishedEventArgs : EventArgs
	{
		readonly bool success;
		/// <summary>
		/// Null on success. It is also null when the task ended by cancellation, because the
		/// manager passes no exception in that case.
		/// </summary>
		readonly Exception exception;

		/// <summary>
		/// Initializes a new instance of the  <see
		/// cref="AsynchronousTaskFinishedEventArgs"/> class.
		/// </summary>
		public AsynchronousTaskFinishedEventArgs(bool success, Exception exception)
		{
			this.success = success;
			this.exception = exception;
		}

		/// <summary>
		/// Whether the task finished successfully.
		/// </summary>
		public bool Success
		{
			get { return success; }
		}

		/// <summary>
		/// The exception encountered if the task did not complete
		/// successfully, otherwise <c>null</c>.
		/// </summary>
		public Exception Exception
		{
			get { return exception; }
		}
	}
}
