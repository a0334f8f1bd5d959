using System;
using System.Threading;
using log4net;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// A service class that is responsible for a global tracking of background jobs, 
    /// thus allowing for e.g. a graceful shutdown
    /// </summary>
    internal sealed class BackgroundJobTrackerService
    {
        /// <summary>
        /// Gets the number of currently running jobs
        /// </summary>
        public long NumberOfCurrentJobs
        {
            get
            {
                return Interlocked.Read(ref numberOfCurrentJobs);
            }
        }

        /// <summary>
        /// Whether there are currently running jobs
        /// </summary>
        public bool HasCurrentJobs => NumberOfCurrentJobs > 0;

        /// <summary>
        /// Event signaling that a job was removed
        /// </summary>
        public event EventHandler OnJobRemoved;

        /// <summary>
        /// Increments the number of currently running jobs
        /// </summary>
        public void AddJob()
        {
            // Interlocked keeps the count exact when jobs start and finish on different threads
            // without a lock.
            long value = Interlocked.Increment(ref numberOfCurrentJobs);
            if (AddRemoveJobLog.IsDebugEnabled)
            {
                AddRemoveJobLog.DebugFormat("AddJob, numberOfCurrentJobs is {0}", value);
            }
        }

        /// <summary>
        /// Decrements the number of currently running jobs
        /// </summary>
        public void RemoveJob()
        {
            // Nothing stops the count going below zero if RemoveJob is called more often than
            // AddJob.
            long value = Interlocked.Decrement(ref numberOfCurrentJobs);
            if (AddRemoveJobLog.IsDebugEnabled)
            {
                AddRemoveJobLog.DebugFormat("RemoveJob, numberOfCurrentJobs is {0}", value);
            }
            // Raised after each removal, not only when the count reaches zero; listeners should
            // read NumberOfCurrentJobs.
            OnJobRemoved?.Invoke(this, new EventArgs());
        }

        private static readonly ILog AddRemoveJobLog = LogManager.GetLogger(typeof(BackgroundJobTrackerService));
        private long numberOfCurrentJobs;
    }
}
