using System.ComponentModel;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Background Worker te report the progress to a string and to the progress bar.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class MessageProgressWorker : BackgroundWorker
	{
		/// <summary>
		/// Event for the progress message changed event
		/// </summary>
		public event ProgressMessageChanged ProgressMessageChanged;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageProgressWorker()
        {
            // Cancellation is enabled so that CancellationPending can stop further progress
            // messages.
            WorkerSupportsCancellation = true;
        }

		/// <summary>
		/// Method to report the progress of the background worker.
		/// </summary>
        /// <remarks>this method cannot be used in the middle of a handling of progress changed.</remarks>
		/// <param name="message">The progress message</param>
		public void ReportProgress(string message)
		{
            // Messages are dropped once cancellation is requested. The handler runs on the calling
            // thread, not marshalled to the UI thread the way ReportProgress(int) is.
            if (ProgressMessageChanged != null && !CancellationPending)
                ProgressMessageChanged(this, new ProgressMessageChangedEventArgs(message));
		}
	}
}
