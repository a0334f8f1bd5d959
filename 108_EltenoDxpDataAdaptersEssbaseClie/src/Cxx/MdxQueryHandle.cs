/*
 * Holds the native pointer of an Essbase MDX query and closes it through
 * NativeMethods.Instance.CloseEssbaseMdxQuery when disposed or, failing that, when finalized.
 */
using System;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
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
        /// A close that throws is only logged as a warning, and the handle is still marked
        /// disposed, so later Dispose calls do not try again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.CloseEssbaseMdxQuery(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing Essbase MDX query", e);
            }
            disposed = true;
        }
    }
}
