using System;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// This class wraps a Connection opened by opening a SapBw connection on the
    /// native side, the connection can be used to interface with the native
    /// code and should be disposed of after use. Of note, this code mixes calls
    /// to native code and exceptions thrown by it, with exceptions thrown by the
    /// .Net environment.
    /// </summary>
    internal sealed class ConnectionHandle : IDisposable
    {
        private readonly IntPtr pointer;
        private bool disposed;

        public ConnectionHandle(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        ~ConnectionHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.pointer; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag keeps a second Dispose, or the finalizer after Dispose, from freeing
        /// the connection twice.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwConnection(this);
            }
            catch (Exception exception)
            {
                // Logged, not thrown, because this can run on the finalizer thread.
                Logger.Warn("An exception was thrown when disposing a SAP BW connection", exception);
            }

            // Marked disposed even after a failed free, to avoid freeing twice.
            this.disposed = true;
        }
    }
}
