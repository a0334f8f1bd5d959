using System;
using System.IO;

using log4net;

using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// This class represents a temporary file. The file is deleted when this object is disposed.
    /// </summary>
    internal class TemporaryFileName : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (TemporaryFileName));

        private readonly string name;
        private bool disposed;
        private DisposeTracker disposeTracker;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryFileName"/> class, using
        /// the specified name.
        /// </summary>
        /// <param name="name">The fully qualified name.</param>
        public TemporaryFileName(string name)
        {
            this.name = name;
            disposeTracker = DisposeTrackerLog<TemporaryFileName>.CreateDisposeTracker(DisposeTrackerLogOverhead.Normal);
        }

        /// <summary>
        /// Destructs an instance of the <see cref="TemporaryFileName"/> class.
        /// </summary>
        ~TemporaryFileName()
        {
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledInternal();
            // Passing false still deletes the file, since the file on disk is the resource this
            // object owns.
            Dispose(false);

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Finalize {0}.", GetType().Name);
            }
        }

        /// <summary>
        /// Gets the name of the temporary file, including path. Does not change over time but keep
        /// in mind that the file may have been deleted from disk if the object has been disposed.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs the actual delete were necessary.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, the finalizer is not needed and is not counted.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual dispose.
        /// </summary>
        /// <param name="disposing">Whether to dispose managed vs unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            // File.Delete raises no error when the file is already gone, so a second delete or an
            // externally removed file passes silently.
            SafeTryDelete();
            // Set even when the delete failed, so a failed delete is never retried by a later
            // Dispose or the finalizer.
            disposed = true;
        }

        private void SafeTryDelete()
        {
            // Exceptions are logged instead of raised, because this also runs on the finalizer
            // thread, where an unhandled exception ends the process.
            try
            {
                File.Delete(name);
            }
            catch (Exception e)
            {
                if (Log.IsInfoEnabled)
                {
                    Log.Info("Unable to delete temp file " + name + ".", e);
                }
            }
        }

        #endregion
    }
}
