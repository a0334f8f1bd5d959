using System;
namespace Bootstrapper.Controller
{
    /// <summary>
    /// Wrapper for the OnProgressEvent.
    /// </summary>
    public class ProgressEvent : EventArgs
    {
        /// <summary>
        /// The value is passed through unchanged. No range is enforced here.
        /// </summary>
        public int Progress { get; private set; }
        public ProgressEvent(int progress)
        {
            Progress = progress;
        }
    }
}
