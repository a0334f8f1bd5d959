/*
 * Gives internal code the handle of the Windows desktop window by calling GetDesktopWindow from
 * user32.dll through P/Invoke.
 */
using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal static class User32Wrapper
    {
        internal static IntPtr GetDesktopWindow()
        {
            return NativeMethods.NativeGetDesktopWindow();
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
            public static extern IntPtr NativeGetDesktopWindow();
        }
    }
}
