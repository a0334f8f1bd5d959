/*
 * Wraps a native pointer to one CubeInformation structure and exposes a managed copy of it. It
 * frees the native memory through NativeMethods.Instance.FreeEssbaseCubeInformation on Dispose or
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    internal sealed class CubeInformationHandle : IDisposable
    {
        private readonly IntPtr structPointer;

        private bool disposed;

        internal CubeInformationHandle(IntPtr structPointer)
        {
            this.structPointer = structPointer;
        }

        ~CubeInformationHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get
            {
                return structPointer;
            }
        }

        /// <summary>
        /// Each read marshals a new copy from Pointer, so edits to the returned struct never reach
        /// native memory and every access reads the native data again.
        /// </summary>
        internal CubeInformation CubeInformation
        {
            get
            {
                return (CubeInformation)Marshal.PtrToStructure(Pointer, typeof(CubeInformation));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Failures in the native free are logged as warnings rather than thrown, so neither
        /// Dispose nor the finalizer raises them.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeEssbaseCubeInformation(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing qualified cube names", e);
            }
            disposed = true;
        }
    }
}
