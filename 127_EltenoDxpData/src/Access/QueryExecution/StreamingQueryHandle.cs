using System;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    /// <summary>
    /// A handle to a streaming query result. Allows writing the result and
    /// provides an error if the query was unsuccessful.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class StreamingQueryHandle : IDisposable
    {
        private DisposeTracker disposeTracker;
        private readonly IDisposable dataAdapterConnectionHandle;

        /// <summary>
        /// Creates a handle to a streaming query result.
        /// </summary>
        /// <param name="dataAdapterConnectionHandle">The data adapter connection shared.</param>
        public StreamingQueryHandle(IDisposable dataAdapterConnectionHandle)
            : this(null, dataAdapterConnectionHandle)
        { }

        /// <summary>
        /// Creates a streaming query result with an error.
        /// </summary>
        /// <param name="error">
        /// The query error, can't be null.
        /// </param>
        public StreamingQueryHandle(DataAdapterError error)
            : this(error, null)
        { }

        /// <summary>
        /// Creates a streaming query result.
        /// </summary>
        /// <param name="error">The query error, or null.</param>
        /// <param name="dataAdapterConnectionHandle">The data adapter connection shared.</param>
        public StreamingQueryHandle(DataAdapterError error, IDisposable dataAdapterConnectionHandle)
        {
            // The tracker is created before anything else so a handle that is never disposed can
            // be reported.
            this.disposeTracker = DisposeTrackerLog<StreamingQueryHandle>.CreateDisposeTracker();
            // The connection handle may be null, which is always the case for a handle built from
            // an error alone.
            this.dataAdapterConnectionHandle = dataAdapterConnectionHandle;
            this.Error = error;
        }

        /// <summary>
        /// Null if the query succeeded, or an error if the query failed.
        /// </summary>
        public DataAdapterError Error { get; }

        /// <summary>
        /// If the query resulted in a successful streaming query result.
        /// </summary>
        public bool IsSuccessful => this.Error == null;

        /// <summary>
        /// Cleans up any resources held.
        /// </summary>
        public void Dispose()
        {
            // Clearing the tracker by reference marks the handle as disposed; the connection
            // handle is disposed after it and may be null.
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);
            this.dataAdapterConnectionHandle?.Dispose();
        }
    }
}
