/*
 * Holds an opaque native pointer from a metadata load. It passes the handle to
 * FreeSapBwLoadMetadata on Dispose, or from the finalizer if Dispose was never called.
 */
using System;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class LoadMetadataHandle : IDisposable
    {
        private readonly IntPtr pointer;
        private bool disposed;

        public LoadMetadataHandle(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        ~LoadMetadataHandle()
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

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                // A failure is logged as a warning and swallowed, so disposing does not throw to
                // the caller.
                NativeMethods.Instance.FreeSapBwLoadMetadata(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing SAP BW Load Metadata instance", exception);
            }

            // Set whether or not the free succeeded, so repeated Dispose calls do nothing.
            this.disposed = true;
        }
    }
}
