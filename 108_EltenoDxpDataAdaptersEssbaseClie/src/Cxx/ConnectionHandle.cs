/*
 * Holds the native pointer of an Essbase connection and releases it through
 * NativeMethods.Instance.FreeEssbaseConnection, either when Dispose is called or from the
 * finalizer if it never was.
 */
using System;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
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
            get
            {
                return pointer;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set after the attempt whether or not the free call threw, so a failed
        /// release is logged once and never retried.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeEssbaseConnection(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing Essbase connection", e);
            }
            disposed = true;
        }
    }
}
