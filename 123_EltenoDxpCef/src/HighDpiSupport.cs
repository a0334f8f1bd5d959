using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Helper methods to work with process DPI awareness on Windows Vista and above.
    /// </summary>
    internal static class HighDpiSupport
    {

        /// <summary>
        /// Whether the process should be forced to be DPI unaware. When not set, it is
        /// initialized from the current DPI awareness of the process.
        /// </summary>
        public static bool? ForceDpiUnaware { get; set; }

        /// <summary>
        /// On Windows, makes the process DPI unaware when ForceDpiUnaware is set, or when
        /// it is not set and the process already is DPI unaware.
        /// </summary>
        public static void OnAfterRuntimeLoad()
        {
            // DPI awareness is only managed on Windows, and other platforms leave it unchanged.
            if (CefRuntime.Platform != CefRuntimePlatform.Windows)
                return;
            if (!ForceDpiUnaware.HasValue)
                ForceDpiUnaware = IsCurrentProcessDpiUnaware();
            if (ForceDpiUnaware.GetValueOrDefault(false))
                SetProcessDpiAwareness(DpiUnaware);
        }

        /// <summary>
        /// A wrapper around the native method which only works on Windows 8.1 and above.
        /// </summary>
        /// <param name="highDpi">true to allow high DPI rendering of the process web player, false to force it to use the unaware mode.</param>
        public static void SetProcessDpiAwareness(bool highDpi)
        {
            // SetProcessDpiAwareness exists SHCore.dll on Windows 8.1 and up, but wasn't on Windows 8
            int result = SetProcessDpiAwareness(highDpi ? PerMonitorDpiAware : DpiUnaware);
            // The native call returns an HRESULT where 0 is success. It fails, for example, once
            // awareness has already been fixed for the process.
            if (result != 0)
            {
                throw new InvalidOperationException("Failed to set SetProcessDpiAwareness");
            }
        }

        /// <summary>
        /// Check if the web player process if unware of DPI. Only works on Windows 8.1 and above, other platforms 
        /// will result in InvalidOperationException being thrown.
        /// </summary>
        private static bool IsCurrentProcessDpiUnaware()
        {
            var handle = Process.GetCurrentProcess().Handle;

            int value;
            int result = GetProcessDpiAwareness(handle, out value);
            if (result != 0)
            {
                throw new InvalidOperationException(String.Format("GetProcessDpiAwareness failed with code {0}", result));
            }
            // Values 1 (system aware) and 2 (per-monitor aware) both count as aware.
            return value == DpiUnaware;

        }

        [DllImport("SHCore.dll", SetLastError = true)]
        private static extern int GetProcessDpiAwareness(IntPtr handle, out int awareness);

        [DllImport("SHCore.dll", SetLastError = true)]
        private static extern int SetProcessDpiAwareness(int awareness);

        /// <summary>
        /// These values follow the PROCESS_DPI_AWARENESS enumeration used by SHCore.
        /// </summary>
        private const int DpiUnaware = 0;

        private const int PerMonitorDpiAware = 2;
    }
}
