/*
 * Wraps a native ErrorInformation record, marshals it into managed form on request, and releases
 * it through the native library on Dispose or finalization. Callers read ErrorInformation and pass
 * that copy to the static helpers. The helpers follow its RfcErrorInformation and
 * BapiErrorInformation pointers to their own records. All of this reading needs the native memory
 * behind those pointers to still be allocated.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class ErrorInformationHandle : IDisposable
    {
        private readonly IntPtr structPointer;
        private bool disposed;

        internal ErrorInformationHandle(IntPtr structPointer)
        {
            this.structPointer = structPointer;
        }

        ~ErrorInformationHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.structPointer; }
        }

        internal ErrorInformation ErrorInformation
        {
            // Marshals again on every access, so each read returns a new copy of whatever the
            // native record holds at that moment.
            get { return (ErrorInformation)Marshal.PtrToStructure(Pointer, typeof(ErrorInformation)); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static bool IsRfcError(ErrorInformation errorInformation)
        {
            // Only a non-zero RfcErrorInformation pointer marks this kind of error; the
            // BapiErrorInformation pointer is not consulted.
            return IntPtr.Zero != errorInformation.RfcErrorInformation;
        }

        internal static RfcErrorInformation GetRfcErrorInformation(ErrorInformation errorInformation)
        {
            if (IntPtr.Zero == errorInformation.RfcErrorInformation)
            {
                // A zero pointer yields a default record instead of an exception, so callers test
                // IsRfcError first when they must tell the two cases apart.
                return default;
            }

            return (RfcErrorInformation)Marshal.PtrToStructure(
                errorInformation.RfcErrorInformation, typeof(RfcErrorInformation));
        }

        internal static BapiErrorInformation GetBapiErrorInformation(ErrorInformation errorInformation)
        {
            if (IntPtr.Zero == errorInformation.BapiErrorInformation)
            {
                return default;
            }

            return (BapiErrorInformation)Marshal.PtrToStructure(
                errorInformation.BapiErrorInformation, typeof(BapiErrorInformation));
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwErrorInformation(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing SAP BW error information", exception);
            }

            // Marked disposed even after a failed free, so the release is attempted only once.
            this.disposed = true;
        }
    }
}
