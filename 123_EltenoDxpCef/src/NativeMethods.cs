using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Windows functions used by the browser control and the sub-process program.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Converts a point in a window's client area to screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point point);

        /// <summary>
        /// Sets the order in which Windows shuts this process down, relative to the others.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetProcessShutdownParameters(uint level, uint flags);
    }
}
