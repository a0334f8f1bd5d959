using System.ComponentModel;

namespace DraraNor.LiveView.API {

    /// <summary>
    /// Background worker (thread) that is bound to a LiveViewConnection.
    /// </summary>
    [DesignerCategory("")]
    public class ConnectionBackgroundWorker : BackgroundWorker {

        /// <summary>
        /// The connection associated with this background worker.
        /// </summary>
        public ILiveViewConnection Connection { get; internal set; }

        /// <summary>
        /// Only the factory creates workers, so each one is bound to a connection.
        /// </summary>
        internal ConnectionBackgroundWorker() {
            // Progress and cancellation are enabled so the bound connection can report state and
            // be stopped through the worker.
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }
    }
}
