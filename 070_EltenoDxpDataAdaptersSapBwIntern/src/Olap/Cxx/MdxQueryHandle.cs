/*
 * Keeps the native pointer of a prepared MDX query and exposes it through Pointer. It hands the
 * handle to FreeSapBwMdxQuery on Dispose, or from the finalizer if Dispose was skipped.
 */
using System;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// This class is a handle returned after preparing an Essbase MDX query
    /// </summary>
    internal sealed class MdxQueryHandle : IDisposable
    {
        private readonly IntPtr pointer;
        private bool disposed;

        public MdxQueryHandle(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        ~MdxQueryHandle()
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
            // Guards against a second free: Dispose may be called more than once, and the
            // finalizer is suppressed only after a Dispose call.
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwMdxQuery(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing Essbase MDX query", exception);
            }

            this.disposed = true;
        }
    }
}
