using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal
{
    /// <summary>
    /// Int64 error codes from the native layer that mark a timeout, a cancellation and a terminated
    /// request.
    /// </summary>
    internal static class EssbaseNativeErrorCodes
    {
        public const Int64 TimeoutErrorCode = -255;
        public const Int64 CanceledErrorCode = -256;
        public const Int64 RequestTerminatedErrorCode = 1024015;
    }
}
